/*
 * Runs DBContext against the database at Client.Conn and reads each tr_order row back through
 * Client.Sql, so the checks see what reached the table rather than what the model holds. NewOrder
 * gives each case a fresh key. The last test maps a hand-built DataTable and does not touch the
 * database.
 */
using Db;
using Db.DbModels;
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// DBContext, which every job writes and reads through, on the running database: Insert and Update
    /// of a model, transactions one after another, Dispose, reading rows into a model.
    /// </summary>
    public class DbTests
    {
        static string NewOrder() => "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Rows[0] throws when no row has the key, so a lost insert fails here.
        /// </summary>
        static DataRow Order(string ord_id) => Client.Sql($"select amount, create_time, company, status from tr_order where ord_id = '{ord_id}'").Rows[0];

        [Fact]
        public void Insert_and_update_send_numbers_dates_and_nulls_as_themselves_whatever_the_culture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.5 prints as "1,5" and dates come day first, so any value turned into
            // SQL text through the current culture would be misread; the finally block restores
            // the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // 1,5 and 14.12.2026
            try
            {
                var db = new DBContext(Client.Conn);
                var ord = new tr_order { ord_id = NewOrder(), amount = 1.5m, create_time = new DateTime(2026, 12, 14, 9, 5, 0), company = "甲", status = "0" };
                db.Insert(ord);
                Assert.Equal((1.5m, new DateTime(2026, 12, 14, 9, 5, 0)), ((decimal)Order(ord.ord_id)["amount"], (DateTime)Order(ord.ord_id)["create_time"]));

                // an unset date is left out
                var unset = new tr_order { ord_id = NewOrder(), status = "0" };
                db.Insert(unset);
                Assert.Equal(DBNull.Value, Order(unset.ord_id)["create_time"]);

                // a date before 2000 stays, a null field becomes NULL
                ord.create_time = new DateTime(1990, 5, 1);
                ord.company = null;
                ord.amount = 2.25m;
                // Keyed by ord_id, only the three listed columns are written, so status keeps "0".
                db.Update(ord, "ord_id", "create_time,company,amount");
                var row = Order(ord.ord_id);
                Assert.Equal((new DateTime(1990, 5, 1), DBNull.Value, 2.25m), ((DateTime)row["create_time"], row["company"], (decimal)row["amount"]));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void A_second_transaction_after_a_commit_is_a_new_one_and_dispose_rolls_back()
        {
            var db = new DBContext(Client.Conn);
            var ord = new tr_order { ord_id = NewOrder(), status = "0" };
            // After CommitTran, BeginTran must open a new transaction: its rollback undoes only
            // the status update, and the committed insert stays.
            db.BeginTran();
            db.Insert(ord);
            db.CommitTran();
            db.BeginTran();
            db.ExecuteScalar($"update tr_order set status = '1' where ord_id = '{ord.ord_id}'");
            db.RollBackTran();
            Assert.Equal("0", Order(ord.ord_id)["status"]);

            // The block leaves the transaction uncommitted, so Dispose must roll it back or status
            // would read "2".
            using (var open = new DBContext(Client.Conn))
            {
                open.BeginTran();
                open.ExecuteScalar($"update tr_order set status = '2' where ord_id = '{ord.ord_id}'");
            }
            // A separate context then writes the same row; company changing while status stays "0"
            // shows that the disposed transaction ended.
            new DBContext(Client.Conn).ExecuteScalar($"update tr_order set company = '乙' where ord_id = '{ord.ord_id}'");
            Assert.Equal(("0", "乙"), ((string)Order(ord.ord_id)["status"], (string)Order(ord.ord_id)["company"]));
        }

        class Flags
        {
            public int? qty { get; set; }
            public DateTime? day { get; set; }
            public bool done { get; set; }
            public byte level { get; set; }
            public Guid id { get; set; }
        }

        [Fact]
        public void Nullable_boolean_byte_and_guid_properties_are_read_from_their_columns()
        {
            var t = new DataTable();
            // Columns.Add with only a name makes string columns, so DataRowToModel has to parse
            // text into int?, DateTime?, bool, byte and Guid.
            foreach (var c in new[] { "qty", "day", "done", "level", "id" }) t.Columns.Add(c);
            var id = Guid.NewGuid();
            t.Rows.Add(7, new DateTime(2026, 1, 2), true, 3, id);
            var m = DBContext.DataRowToModel<Flags>(t.Rows[0]);
            Assert.Equal((7, new DateTime(2026, 1, 2), true, (byte)3, id), (m.qty, m.day, m.done, m.level, m.id));
        }
    }
}
