/*
 * Serves an operator's item catalogue and the purchase vouchers kept for items. Catalogue reads
 * tie items to an operator through the bi_t_supcust_bind_item list. Voucher writes keep one
 * ot_safe_account_flow row per sheet and item, all inside a single transaction that the service
 * opens, commits or rolls back, and then closes. Every query is parameterised through Param, which
 * turns null into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Api.Model.wingman;
using Db;
using Db.DbModels;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 商品：操作员绑定的商品目录、商品凭证、商品与客户搜索
    /// </summary>
    public class ItemService
    {
        private readonly DBContext Db;

        public ItemService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 获取商品分类：含操作员绑定商品的一级分类
        /// </summary>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetAllItemCls(string oper_id)
        {
            // An item counts as bound when its number followed by ';' occurs anywhere in
            // bind_item, and it belongs to the top-level class named by the first two characters
            // of its class code. Classes with no bound item drop out through the inner joins, and
            // item_count counts each item once.
            var sql = @"select c.item_clsno, c.item_clsname, count(distinct i.item_no) as item_count
            from bi_t_item_cls as c with(nolock)
                     inner join bi_t_item_info as i with(nolock) on SUBSTRING(i.item_clsno, 1, 2) = c.item_clsno
                     inner join bi_t_supcust_bind_item as b with(nolock) on b.supcust_no = @oper_id
                and b.bind_item like '%' + i.item_no + ';%'
            where LEN(c.item_clsno) = 2
            group by c.item_clsno, c.item_clsname
            order by c.item_clsno";
            return Db.ExecuteToTable(sql, new[] { Param("@oper_id", oper_id) });
        }

        /// <summary>
        /// 获取分类下操作员绑定的商品
        /// </summary>
        /// <param name="item_clsno"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetItem(string item_clsno, string oper_id)
        {
            // item_clsno is matched as a prefix, so a two-character class also returns items of
            // its sub-classes, and an empty or null class returns every bound item.
            var sql = @"select i.item_no, i.item_subno, i.item_name, i.unit_no, i.item_size,
                   CONVERT(DECIMAL(13, 2), i.price) as price
            from bi_t_item_info as i with(nolock)
                     inner join bi_t_supcust_bind_item as b with(nolock) on b.supcust_no = @oper_id
                and b.bind_item like '%' + i.item_no + ';%'
            where i.item_clsno like @item_clsno + '%'
            order by i.item_no";
            return Db.ExecuteToTable(sql, new[] { Param("@item_clsno", item_clsno), Param("@oper_id", oper_id) });
        }

        /// <summary>
        /// 获取商品详情
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public DataTable GetItemDetail(string item_no)
        {
            // Left joins keep the item when its class or supplier row is missing; an unknown
            // item_no yields an empty table.
            var sql = @"select i.item_no, i.item_subno, i.item_name, i.item_clsno, c.item_clsname, i.unit_no, i.item_size,
                   i.barcode, CONVERT(DECIMAL(13, 2), i.price) as price, CONVERT(DECIMAL(13, 2), i.base_price) as base_price,
                   i.sup_no, s.sup_name
            from bi_t_item_info as i with(nolock)
                     left join bi_t_item_cls as c with(nolock) on i.item_clsno = c.item_clsno
                     left join bi_t_supcust_info as s with(nolock) on i.sup_no = s.supcust_no
            where i.item_no = @item_no";
            return Db.ExecuteToTable(sql, new[] { Param("@item_no", item_no) });
        }

        /// <summary>
        /// 更新商品凭证：写入所选采购单中含该商品的单据
        /// </summary>
        /// <param name="model"></param>
        /// <param name="sheet_no"></param>
        public void UpdateItemCertificate(UpdateItemCertificateMod model, List<string> sheet_no)
        {
            // Goes through the batch path, so a single item follows the same transaction and
            // per-sheet rules.
            UpdateItemCertificate2(new List<UpdateItemCertificateMod> { model }, sheet_no);
        }

        /// <summary>
        /// 批量更新商品凭证：每张单据、每个商品一条 ot_safe_account_flow，已有则更新
        /// </summary>
        /// <param name="list"></param>
        /// <param name="sheet_no"></param>
        public void UpdateItemCertificate2(List<UpdateItemCertificateMod> list, List<string> sheet_no)
        {
            // All sheets and items share one transaction, so a failure on any pair undoes every
            // row already written in this call.
            Db.BeginTran();
            try
            {
                foreach (var model in list)
                {
                    foreach (var sheet in sheet_no)
                    {
                        var pars = new[] { Param("@sheet_no", sheet), Param("@item_no", model.item_no) };
                        var exists = Db.ExecuteScalar(@"select count(*) from co_t_order_child
                        where sheet_no = @sheet_no and item_no = @item_no", pars);
                        // Sheets whose order lines do not contain the item are skipped, and no
                        // voucher row is created for them.
                        if (Conv.ToInt(exists) == 0) continue;

                        var flow = Db.ExecuteToModel<ot_safe_account_flow>(@"select * from ot_safe_account_flow
                        where sheet_no = @sheet_no and item_no = @item_no",
                            new[] { Param("@sheet_no", sheet), Param("@item_no", model.item_no) });
                        var row = new ot_safe_account_flow
                        {
                            sheet_no = sheet,
                            supcust_no = model.supcust_no,
                            item_no = model.item_no,
                            voucher_url1 = model.voucher_url1,
                            voucher_url2 = model.voucher_url2,
                            voucher_url3 = model.voucher_url3,
                            voucher_url4 = model.voucher_url4,
                            voucher_no = model.voucher_no,
                            ms_other = model.ms_other,
                            oper_date = DateTime.Now
                        };
                        // A new flow_id is the current maximum plus one, read inside the
                        // transaction. With a maximum of 41 the row gets 42, and an empty table
                        // gives 1.
                        if (flow == null)
                        {
                            row.flow_id = Conv.ToDecimal(Db.ExecuteScalar(
                                "select isnull(max(flow_id),0) from ot_safe_account_flow")) + 1;
                            Db.Insert(row);
                        }
                        else
                        {
                            // Reusing the stored flow_id points the update at the existing row for
                            // this sheet and item; the column list passed limits what changes.
                            row.flow_id = flow.flow_id;
                            Db.Update(row, "flow_id", "voucher_url1,voucher_url2,voucher_no,ms_other,oper_date");
                        }
                    }
                }

                Db.CommitTran();
            }
            catch (Exception)
            {
                // The rollback comes before the rethrow, so callers see the original exception
                // with nothing from the batch kept.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                // Runs after both commit and rollback, so the connection is closed whether or not
                // the batch succeeded.
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 获取商品在该供应商采购单上的最新凭证
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        public GetVercherMod GetItemCertificate(string item_no, string supcust_no)
        {
            // Only flows on order sheets of the given supplier count. With several vouchers the
            // latest oper_date wins, and flow_id breaks ties.
            var sql = @"select top 1 a.item_no, c.item_name, b.sup_no, s.sup_name,
                   a.voucher_url1, a.voucher_url2, a.voucher_url3, a.voucher_url4, a.voucher_no, a.ms_other
            from ot_safe_account_flow as a with(nolock)
                     inner join co_t_order_main as b with(nolock) on a.sheet_no = b.sheet_no
                     left join bi_t_item_info as c with(nolock) on a.item_no = c.item_no
                     left join bi_t_supcust_info as s with(nolock) on b.sup_no = s.supcust_no
            where a.item_no = @item_no
              and b.sup_no = @supcust_no
            order by a.oper_date desc, a.flow_id desc";
            return Db.ExecuteToModel<GetVercherMod>(sql, new[] { Param("@item_no", item_no), Param("@supcust_no", supcust_no) });
        }

        /// <summary>
        /// 搜索商品
        /// </summary>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public DataTable GetItemList(string key, int size)
        {
            // Searching is delegated to CgAssService on the same context, which takes the size as
            // text.
            return new CgAssService(Db).GetItemList(key, size.ToString());
        }

        /// <summary>
        /// 搜索客户
        /// </summary>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public DataTable GetCustList(string key, int size)
        {
            // Only rows flagged 'C' are searched. key is matched anywhere in the number or name,
            // and size is bound as a parameter for top to limit the rows returned.
            var sql = @"select top (@size) supcust_no, sup_name, sup_man, sup_addr
            from bi_t_supcust_info with(nolock)
            where supcust_flag = 'C'
              and (supcust_no like '%' + @key + '%' or sup_name like '%' + @key + '%')
            order by supcust_no";
            return Db.ExecuteToTable(sql, new[] { Param("@size", size), Param("@key", key) });
        }

        /// <summary>
        /// 获取供应商绑定的商品
        /// </summary>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetSupItem(string oper_id)
        {
            // Uses the same binding rule as GetAllItemCls but without a class filter. Ordering by
            // class, then item, keeps the list grouped by class.
            var sql = @"select i.item_no, i.item_subno, i.item_name, i.unit_no, i.item_size, i.item_clsno,
                   CONVERT(DECIMAL(13, 2), i.price) as price
            from bi_t_item_info as i with(nolock)
                     inner join bi_t_supcust_bind_item as b with(nolock) on b.supcust_no = @oper_id
                and b.bind_item like '%' + i.item_no + ';%'
            order by i.item_clsno, i.item_no";
            return Db.ExecuteToTable(sql, new[] { Param("@oper_id", oper_id) });
        }

        private static IDbDataParameter Param(string name, object value)
        {
            // Null values are sent as empty strings, so a null key, class or operator behaves like
            // an empty one in the LIKE filters above.
            return new SqlParameter(name, value ?? "");
        }
    }
}
