/*
 * Reads wx_user rows by cus_id or by openid, and works out the next customer id, all through the
 * injected DBContext.
 */
using System.Data;
using System.Data.SqlClient;
using Db.DbModels;
using Db;
using Api.Helper;
using Api.Model.b2b;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   wx_user 的摘要说明
    /// </summary>
    public class wx_userDAL
    {

        private readonly DBContext Db;

        public wx_userDAL(DBContext _Db)
        {
            this.Db = _Db;
        }

        public wx_user GetInfo(int cus_id)
        {

            string sql = string.Format(@"select * from wx_user where cus_id = '{0}'", cus_id);

            var info = Db.ExecuteToModel<wx_user>(sql);
            return info;

        }

        /// <summary>
        /// Returns max(cus_id) + 1, so a stored max of 57 gives 58. On an empty table max yields
        /// NULL, which fails TryParse and leaves 0, so the result is 1; a missing row also returns
        /// 1.
        /// </summary>
        public int GetMaxCusId()
        {

            string sql = @"select max(cus_id) as cus_id from wx_user ";

            var dt = Db.ExecuteToTable(sql);
            if (dt.Rows.Count == 0)
            {
                return 1;
            }
            int cus_id = 0;
            int.TryParse(dt.Rows[0]["cus_id"].ToString(), out cus_id);
            return cus_id + 1;
        }

        public wx_user SelectByOpenId(string open_id)
        {

            string sql = "select * from wx_user where openid = @open_id ";

            var info = Db.ExecuteToModel<wx_user>(sql, new IDbDataParameter[] { new SqlParameter("@open_id", open_id ?? "") });
            return info;

        }


    }
}
