/*
 * Looks up one tr_order row by ord_id through the injected DBContext; the id goes in as a SQL
 * parameter, and a null id is sent as an empty string.
 */
using System.Data;
using System.Data.SqlClient;
using Db;
using Db.DbModels;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   订单 DAL
    /// </summary>
    public class tr_orderDAL
    {

        private readonly DBContext Db;

        public tr_orderDAL(DBContext _Db)
        {
            this.Db = _Db;
        }

        #region 查看
        public tr_order SelectById(string ord_id)
        {
            string sql = @"select * from tr_order where ord_id = @ord_id";
            var model = Db.ExecuteToModel<tr_order>(sql, new IDbDataParameter[] { new SqlParameter("@ord_id", ord_id ?? "") });
            return model;
        }
        #endregion



    }//class
}//namespace
