/*
 * Reads order lines from tr_order_item by order id through the injected DBContext. The two
 * SelectById overloads differ in scope: the one taking row_index fetches one line whatever its
 * enable flag, while the one taking only ord_id returns the lines whose enable is '1'. Null ids
 * are sent as empty strings.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Db;
using Db.DbModels;
using Api.Helper;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   tr_order_item 的摘要说明
    /// </summary>
    public class tr_order_itemDAL
    {

        private readonly DBContext Db;

        public tr_order_itemDAL(DBContext _Db)
        {
            this.Db = _Db;
        }

        public tr_order_item SelectById(string ord_id, int row_index)
        {
            string sql = @"select * from tr_order_item where ord_id=@ord_id and row_index=@row_index";
            return Db.ExecuteToModel<tr_order_item>(sql, new IDbDataParameter[] { new SqlParameter("@ord_id", ord_id ?? ""), new SqlParameter("@row_index", row_index) });
        }

        public List<tr_order_item> SelectById(string ord_id)
        {
            string sql = "select * from tr_order_item where ord_id = @ord_id and enable = '1' ";
            return Db.ExecuteToList<tr_order_item>(sql, new IDbDataParameter[] { new SqlParameter("@ord_id", ord_id ?? "") });
        }

    }
}
