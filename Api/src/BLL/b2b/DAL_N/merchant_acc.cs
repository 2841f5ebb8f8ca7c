/*
 * Reads a merchant account record through the injected DBContext. It runs a query without
 * parameters and maps the result to Model.b2b.merchant_acc.
 */
using Api.Helper;
using Api.Model.b2b;
using Db;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace Api.BLL.b2b.DAL_N
{
    public class merchant_acc
    {
        private readonly DBContext Db;

        public merchant_acc(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 获取商户账户
        /// </summary>
        /// <returns></returns>
        public Model.b2b.merchant_acc SelectById()
        {
            string strSql = "select * from merchant";
            // ExecuteToModel is called without a parameter array because the query has no
            // placeholders.
            Model.b2b.merchant_acc model = Db.ExecuteToModel<Model.b2b.merchant_acc>(strSql);
            // No row raises RenritroException instead of returning null.
            if (model == null)
            {
                throw new Helper.Exceptions.RenritroException("数据不存在！");
            }

            return model;
        }

    }
}
