using Api.Helper;
using Api.Model.b2b;
using Db;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace Api.BLL.b2b.DAL_N
{
    public class merchantDAL
    {
        private readonly DBContext Db;

        public merchantDAL(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 获取商户
        /// </summary>
        /// <param name="mc_id"></param>
        /// <returns></returns>
        public Model.b2b.merchant SelectById(int mc_id)
        {
            string strSql = "select * from merchant where mc_id = @mc_id";
            Model.b2b.merchant model = Db.ExecuteToModel<Model.b2b.merchant>(strSql, new IDbDataParameter[] { new SqlParameter("@mc_id", mc_id) });
            // A missing row raises RenritroException, so callers never receive null from this method.
            if (model == null)
            {
                throw new Helper.Exceptions.RenritroException("商品不存在！");
            }

            return model;
        }

    }
}
