/*
 * Reads and writes key/value settings in the merchant_config table through the injected DBContext.
 * SelectValue looks a value up by key alone and returns a string. SaveValue works per merchant as
 * an upsert: it counts rows for the key and mc_id pair, then updates the existing row or inserts a
 * new one.
 */
using Api.Helper;
using Api.Model.b2b;
using Db;
using System.Data.SqlClient;
using System;
using System.Data;
using System.Linq;

namespace Api.BLL.b2b.DAL_N
{
    public class merchant_config
    {
        private readonly DBContext Db;

        public merchant_config(DBContext _Db)
        {
            Db = _Db;
        }

        public string SelectValue(string cKey)
        {
            string strSql = "select cvalue from merchant_config where ckey=@ckey";
            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                new SqlParameter("@ckey", (object)cKey ?? DBNull.Value)
            };
            object cvalue = Db.ExecuteScalar(strSql, parameters);
            // When ExecuteScalar returns null, for instance because no row matches the key, the
            // caller gets an empty string instead of null.
            return cvalue == null ? "" : cvalue.ToString();
        }

        public void SaveValue(string ckey, string cvalue,int MerId)
        {
            string strSql = "select count(*) from merchant_config where ckey=@ckey and mc_id = @mc_id";
            IDbDataParameter[] countParameters = new IDbDataParameter[]
            {
                new SqlParameter("@ckey", (object)ckey ?? DBNull.Value),
                new SqlParameter("@mc_id", MerId)
            };

            // count(*) comes back as a boxed integer, hence Convert.ToInt32; an existing row with
            // this key for this merchant takes the update branch.
            if (Convert.ToInt32(Db.ExecuteScalar(strSql, countParameters)) != 0)
            {
                string sql1 = @"update merchant_config set cvalue=@cvalue where ckey=@ckey and mc_id = @mc_id";
                IDbDataParameter[] updateParameters = new IDbDataParameter[]
                {
                    new SqlParameter("@cvalue", (object)cvalue ?? DBNull.Value),
                    new SqlParameter("@ckey", (object)ckey ?? DBNull.Value),
                    new SqlParameter("@mc_id", MerId)
                };
                // The value returned by the update is discarded, because ExecuteScalar is used
                // here only to run the statement.
                Db.ExecuteScalar(sql1, updateParameters);
            }
            else
            {
                // This branch runs when the count is 0. For example, SaveValue("theme", "dark", 7)
                // with no existing row inserts (7, "theme", "dark"), and a second identical call
                // then counts 1 and takes the update branch.
                string sql2 = @"insert merchant_config(mc_id,ckey,cvalue)values(@mc_id,@ckey,@cvalue)";
                IDbDataParameter[] insertParameters = new IDbDataParameter[]
                {
                    new SqlParameter("@mc_id", MerId),
                    new SqlParameter("@ckey", (object)ckey ?? DBNull.Value),
                    new SqlParameter("@cvalue", (object)cvalue ?? DBNull.Value)
                };

                Db.ExecuteScalar(sql2, insertParameters);
            }
        }
    }
}
