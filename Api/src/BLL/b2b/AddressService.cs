/*
 * Manages a customer's delivery addresses in tr_address, where each row is keyed by ads_id and
 * owned by cus_no. Add numbers a new row one above the current maximum, and makes it the default
 * only when the customer has no address yet. SetDefault clears every default flag of the customer
 * before raising one. Change and SetDefault first check that the address belongs to the given
 * customer. SelectById looks up by id alone, and GetDefault returns whatever the lookup yields
 * without a check.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Api.BLL.b2b
{
    public class AddressService
    {
        private readonly DBContext db;
        public AddressService(DBContext _db)
        {
            db = _db;
        }

        /// <summary>
        /// Builds a SQL Server parameter, turning null into an empty string so that a null field is
        /// stored and compared as ''.
        /// </summary>
        private static IDbDataParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? "");
        }

        /// <summary>
        /// The new id is written into address.ads_id and also returned through ads_id, so callers
        /// can read either one.
        /// </summary>
        public void Add(tr_address address, out int ads_id)
        {
            var sql = "select 1 from tr_address where cus_no = @cus_no";
            var flag = ValueHelper.Any(db.ExecuteToTable(sql, new[] { Param("@cus_no", address.cus_no) }));

            // A customer's first address becomes the default ("1"). Later ones are stored as "0"
            // until SetDefault changes them.
            address.is_default = flag ? "0" : "1";


            // Ids are shared across all customers. An empty table gives isnull(null,0)+1 = 1, and
            // a table whose highest id is 41 gives 42.
            string max_sql = "select isnull(max(ads_id),0)+1 as ads_id from tr_address ";
            object val = db.ExecuteScalar(max_sql);

            // A null scalar falls back to 1, the same value an empty table yields.
            ads_id = Convert.ToInt32(val ?? 1);
            address.ads_id = ads_id;


            string insert_sql = @"insert into tr_address(ads_id, cus_no, company, sname, mobile, address, is_default, create_time)
            values (@ads_id, @cus_no, @company, @sname, @mobile,
            @address, @is_default, getdate())";
            // ExecuteScalar also runs the insert. Its return value is not read, and create_time
            // comes from the database clock.
            db.ExecuteScalar(insert_sql, new[]
            {
                Param("@ads_id", address.ads_id),
                Param("@cus_no", address.cus_no),
                Param("@company", address.company),
                Param("@sname", address.sname),
                Param("@mobile", address.mobile),
                Param("@address", address.address),
                Param("@is_default", address.is_default)
            });
        }


        public void Change(tr_address address)
        {
            // The id must belong to cus_no. Otherwise a RenritroException is thrown before
            // anything is written.
            string get_sql = @"select ads_id from tr_address where ads_id = @ads_id and cus_no = @cus_no";
            var dt = db.ExecuteToTable(get_sql, new[] { Param("@ads_id", address.ads_id), Param("@cus_no", address.cus_no) });
            if (!ValueHelper.Any(dt))
            {
                throw new RenritroException("该地址已经不存在！");
            }

            // Only the contact fields change, while is_default and cus_no keep their values. The
            // update matches on ads_id alone, after the ownership check above has passed.
            string update_sql = @"update tr_address set sname=@sname,mobile=@mobile,
            address=@address,company=@company where ads_id=@ads_id";
            db.ExecuteScalar(update_sql, new[]
            {
                Param("@sname", address.sname),
                Param("@mobile", address.mobile),
                Param("@address", address.address),
                Param("@company", address.company),
                Param("@ads_id", address.ads_id)
            });
        }


        public void Delete(int ads_id, string cus_no)
        {
            // Matching on cus_no as well means that an id belonging to another customer deletes
            // nothing. No error is raised when no row matches.
            string delete_sql = @"delete from tr_address where ads_id = @ads_id and cus_no = @cus_no";
            db.ExecuteScalar(delete_sql, new[] { Param("@ads_id", ads_id), Param("@cus_no", cus_no) });
        }


        public DataTable GetAll(string cus_no)
        {
            // Returns every address of the customer, including the default one; an unknown
            // customer yields an empty table.
            string sql = "select * from tr_address where cus_no = @cus_no";
            DataTable dt = db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
            return dt;
        }


        public tr_address SelectById(int ads_id)
        {
            string sql = "select * from tr_address where ads_id = @ads_id";

            var model = db.ExecuteToModel<tr_address>(sql, new[] { Param("@ads_id", ads_id) });

            // A missing address raises a RenritroException instead of returning null.
            if (model == null)
            {
                throw new RenritroException("请填写地址！");
            }
            return model;
        }

        public tr_address GetDefault(string cus_no)
        {
            // The lookup result is returned as is, without the null check that SelectById applies.
            string sql = "select * from tr_address where cus_no=@cus_no and is_default='1'";
            var model = db.ExecuteToModel<tr_address>(sql, new[] { Param("@cus_no", cus_no) });
            return model;
        }

        public void SetDefault(int ads_id, string cus_no)
        {
            var sql = "select ads_id from tr_address where cus_no=@cus_no and ads_id=@ads_id";
            DataTable dt = db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no), Param("@ads_id", ads_id) });
            // The address must exist for this customer before any flag is touched, so a wrong id
            // leaves the current default in place.
            if (dt.Rows.Count == 0)
            {
                throw new RenritroException("地址不存在！");
            }

            // Clearing all of the customer's flags first leaves exactly the chosen address
            // flagged. Running the two updates in the other order would set the chosen address and
            // then clear it again, leaving no default.
            string cancel_sql = "update tr_address set is_default='0' where cus_no=@cus_no";
            db.ExecuteScalar(cancel_sql, new[] { Param("@cus_no", cus_no) });

            string update_sql =
                "update tr_address set is_default = '1' where cus_no=@cus_no and ads_id=@ads_id ";
            db.ExecuteScalar(update_sql, new[] { Param("@cus_no", cus_no), Param("@ads_id", ads_id) });
        }
    }
}
