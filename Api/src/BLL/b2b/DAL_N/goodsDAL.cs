/*
 * Loads one product row from the goods table by its id and maps it to Model.b2b.goods through the
 * injected DBContext. A missing row becomes a RenritroException, so SelectById never returns null.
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
    public class goodsDAL
    {
        private readonly DBContext Db;

        public goodsDAL(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 根据ID获取商品
        /// </summary>
        /// <param name="goods_id"></param>
        /// <returns></returns>
        public Model.b2b.goods SelectById(string goods_id)
        {
            string strSql = "select * from goods where goods_id = @goods_id";
            // A null goods_id is wrapped as DBNull.Value because an ADO.NET parameter whose value
            // is plain null is not sent as a database NULL.
            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                new SqlParameter("@goods_id", (object)goods_id ?? DBNull.Value)
            };
            Model.b2b.goods model = Db.ExecuteToModel<Model.b2b.goods>(strSql, parameters);
            // Callers never get null here; a missing product always surfaces as RenritroException.
            if (model == null)
            {
                throw new Helper.Exceptions.RenritroException("商品不存在！");
            }

            return model;
        }

    }
}
