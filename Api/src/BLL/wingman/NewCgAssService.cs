/*
 * Runs the purchase assistant's work on the order tables. It reads distribution sheets, spreads a
 * confirmed supply quantity across sheets, creates priced pre-orders, records quality checks, and
 * lists receiving and put-away sheets for coordinators. Several reads are handed to CgAssService
 * on the same DBContext. Multi-row writes open a transaction on Db, roll back and rethrow on any
 * failure, and always close the connection in finally, so callers cannot count on Db staying open
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using Db;
using Db.DbModels;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 新版采购助理：铺货单、确认供应、验货，及协调员的入库单、上架单
    /// </summary>
    public class NewCgAssService
    {
        private readonly DBContext Db;

        public NewCgAssService(DBContext _Db)
        {
            Db = _Db;
        }

        #region 铺货单

        /// <summary>
        /// 获取铺货单列表
        /// </summary>
        public DataTable GetCGOrderList(DateTime begin, DateTime end, string row, string oper_id)
        {
            // Delegates to CgAssService with the same context; row is passed through as text.
            return new CgAssService(Db).GetCGOrderList(begin, end, row, oper_id);
        }

        /// <summary>
        /// 获取铺货单详情：单据商品行及确认的供应数量、价格
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public DataTable GetCGDetailFormElect(string sheet_no)
        {
            // Lines come in sheet_sort order, which NewPreOrder sets from list position. Lines
            // whose item is missing from bi_t_item_info are dropped by the inner join, and flag is
            // 0 when scan_flag is null.
            var sql = @"select a.sheet_no,
                   CONVERT(varchar(100), a.oper_date, 23)  as oper_date,
                   a.branch_no,
                   a.sup_no,
                   s.sup_name,
                   b.item_no,
                   c.item_name,
                   c.item_subno,
                   c.item_size,
                   b.unit_no,
                   CONVERT(DECIMAL(13, 2), b.order_qnty)  as order_qnty,
                   CONVERT(DECIMAL(13, 2), b.real_qty)    as real_qty,
                   CONVERT(DECIMAL(13, 2), b.in_price)    as price,
                   CONVERT(DECIMAL(13, 2), b.sub_amount)  as sub_amount,
                   b.pick_barcode,
                   b.batch_num,
                   isnull(b.scan_flag, 0)                 as flag
            from co_t_order_main as a with(nolock)
                     inner join co_t_order_child as b with(nolock) on a.sheet_no = b.sheet_no
                     inner join bi_t_item_info as c with(nolock) on b.item_no = c.item_no
                     left join bi_t_supcust_info as s with(nolock) on a.sup_no = s.supcust_no
            where a.sheet_no = @sheet_no
            order by b.sheet_sort, b.item_no";
            return Db.ExecuteToTable(sql, new[] { Param("@sheet_no", sheet_no) });
        }

        /// <summary>
        /// 根据采购单号获得商品汇总
        /// </summary>
        public DataTable GetCGItemDetail(List<string> sheet_no)
        {
            return new CgAssService(Db).GetCGItemDetail(sheet_no);
        }

        /// <summary>
        /// 确认供应：把商品的供应数量按单据顺序分到所选单据（末张取余量），并写入价格和确认人
        /// </summary>
        public void CgCommit(List<string> sheet_no, string item_no, decimal qty, decimal price, string supcust_no,
            string oper_id, string oper_name)
        {
            // Each sheet number gets its own parameter (@sheet_no0, @sheet_no1 and so on), so the
            // IN list is built from parameter names rather than values. An empty list becomes IN
            // (''), matches no sheet and ends in the exception below.
            var pars = sheet_no.Select((x, i) => Param("@sheet_no" + i, x)).ToList();
            var names = pars.Count == 0 ? "''" : string.Join(",", pars.Select(p => p.ParameterName));
            pars.Add(Param("@item_no", item_no));
            pars.Add(Param("@supcust_no", supcust_no));
            pars.Add(Param("@oper_id", oper_id));
            // A sheet is eligible when its supplier is the given supplier, the operator itself, or
            // a supplier linked to the operator in sa_t_mobile_data_main. order_qnty is summed per
            // sheet in case the item appears on several lines.
            var sql = $@"select b.sheet_no, sum(b.order_qnty) as order_qnty
            from co_t_order_main as a with(nolock)
                     inner join co_t_order_child as b with(nolock) on a.sheet_no = b.sheet_no
            where a.sheet_no in ({names})
              and b.item_no = @item_no
              and (a.sup_no = @supcust_no or a.sup_no = @oper_id
                or EXISTS(select * from sa_t_mobile_data_main as dd
                          where a.sup_no = dd.supcust_no and dd.oper_id = @oper_id))
            group by b.sheet_no
            order by b.sheet_no";
            // This read runs before the transaction begins, so the split is based on the
            // quantities as read here.
            var dt = Db.ExecuteToTable(sql, pars.ToArray());
            // Also thrown when none of the chosen sheets is eligible for this supplier or
            // operator.
            if (dt.Rows.Count == 0)
                throw new RenritroException("单据中没有该商品");

            Db.BeginTran();
            try
            {
                // rest starts at the full confirmed quantity and shrinks as each sheet takes its
                // share.
                decimal rest = qty;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Every sheet except the last takes at most its ordered quantity, and the last
                    // takes whatever remains, even beyond its order. With qty 15 and sheets
                    // ordering 10 and 8, they get 10 and 5; with qty 25 they get 10 and 15; with
                    // qty 6 they get 6 and 0.
                    var real_qty = i == dt.Rows.Count - 1
                        ? rest
                        : Math.Min(rest, Conv.ToDecimal(dt.Rows[i]["order_qnty"]));
                    rest -= real_qty;
                    // Every line of the item on that sheet receives the sheet's allocated real_qty
                    // and a sub_amount of real_qty times price. The confirming operator's name
                    // goes into work_man, which Get_Cg_Order_Detail later reads back.
                    Db.ExecuteScalar(@"update co_t_order_child set real_qty = @real_qty, in_price = @in_price, sub_amount = @sub_amount
                    where sheet_no = @sheet_no and item_no = @item_no;
                    update co_t_order_main set work_man = @work_man where sheet_no = @sheet_no;", new[]
                    {
                        Param("@real_qty", real_qty), Param("@in_price", price), Param("@sub_amount", real_qty * price),
                        Param("@sheet_no", dt.Rows[i]["sheet_no"].ToString()), Param("@item_no", item_no),
                        Param("@work_man", oper_name)
                    });
                }

                Db.CommitTran();
            }
            catch (Exception)
            {
                // Any failed update undoes every sheet's allocation from this call before the
                // exception is rethrown.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 铺货单创建预订单（带价格）
        /// </summary>
        public void NewPreOrder(List<NewPreOrderModel> list, string oper_id, string oper_name, string supcust_no)
        {
            // An empty or null list is rejected before any transaction is opened.
            if (list == null || list.Count == 0) throw new RenritroException("商品不能为空");

            Db.BeginTran();
            try
            {
                // CgAssService gets the same Db after the transaction has begun, and the PO number
                // it returns keys both the header and every line.
                var sheet_no = new CgAssService(Db).GetNewOrderCode("PO");
                // The header total is the sum of price times qty over the list, matching the sum
                // of the lines' sub_amount. trans_no is fixed to 'Y' and the other text columns
                // are written as empty strings.
                Db.ExecuteScalar(@"insert into co_t_order_main (sheet_no,p_sheet_no,sup_no,order_man,oper_id,oper_date,
                total_amount,trans_no,coin_code,branch_no,sale_way,is_gen_pc,is_change) values
                (@sheet_no,'',@sup_no,@order_man,@oper_id,@oper_date,@total_amount,'Y','','','','','');", new[]
                {
                    Param("@sheet_no", sheet_no), Param("@sup_no", supcust_no), Param("@order_man", oper_name),
                    Param("@oper_id", oper_id), Param("@oper_date", DateTime.Now),
                    Param("@total_amount", list.Sum(x => x.price * x.qty))
                });

                for (int i = 0; i < list.Count; i++)
                {
                    // Each line starts with real_qty equal to its ordered quantity. sheet_sort
                    // numbers the lines from 1 in list order, so GetCGDetailFormElect shows them
                    // as submitted.
                    Db.ExecuteScalar(@"insert into co_t_order_child (sheet_no,item_no,unit_no,in_price,order_qnty,real_qty,sub_amount,sheet_sort) values
                    (@sheet_no,@item_no,@unit_no,@in_price,@order_qnty,@real_qty,@sub_amount,@sheet_sort);", new[]
                    {
                        Param("@sheet_no", sheet_no), Param("@item_no", list[i].item_no), Param("@unit_no", list[i].unit_no),
                        Param("@in_price", list[i].price), Param("@order_qnty", list[i].qty), Param("@real_qty", list[i].qty),
                        Param("@sub_amount", list[i].price * list[i].qty), Param("@sheet_sort", i + 1)
                    });
                }

                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        #endregion

        #region 验货

        /// <summary>
        /// 采购订单的验货情况：每个商品行是否已验货及最近一次检验明细
        /// </summary>
        public DataTable GetPreItemDetail(string sheet_no)
        {
            // is_check becomes 1 once any check record exists for the item on this sheet. The
            // figures come from the item's detail row with the highest flow_id and default to 0
            // when there is none.
            var sql = @"select b.sheet_no,
                   b.item_no,
                   c.item_name,
                   c.item_size,
                   b.unit_no,
                   CONVERT(DECIMAL(13, 2), b.order_qnty)                  as order_qnty,
                   CONVERT(DECIMAL(13, 2), b.real_qty)                    as real_qty,
                   (case when isnull(m.check_count, 0) > 0 then 1 else 0 end) as is_check,
                   CONVERT(DECIMAL(13, 2), isnull(d.check_qty, 0))        as check_qty,
                   CONVERT(DECIMAL(13, 2), isnull(d.unqualified_qty, 0))  as unqualified_qty,
                   CONVERT(DECIMAL(13, 2), isnull(d.unqualified_rate, 0)) as unqualified_rate
            from co_t_order_child as b with(nolock)
                     inner join bi_t_item_info as c with(nolock) on b.item_no = c.item_no
                     left join (select item_no, count(*) as check_count
                                from ic_t_check_mass with(nolock)
                                where sheet_no = @sheet_no
                                group by item_no) as m on m.item_no = b.item_no
                     left join ic_t_check_mass_detail as d with(nolock) on d.flow_id =
                        (select max(flow_id) from ic_t_check_mass_detail with(nolock)
                         where sheet_no = b.sheet_no and item_no = b.item_no)
            where b.sheet_no = @sheet_no
            order by b.item_no";
            return Db.ExecuteToTable(sql, new[] { Param("@sheet_no", sheet_no) });
        }

        /// <summary>
        /// 提交检验单信息
        /// </summary>
        public void CheckMass(ic_t_check_mass model)
        {
            // The model is inserted as given, with flow_id handed to Db.Insert as a column name;
            // no flow_id is computed here as ItemService does.
            Db.Insert(model, "flow_id");
        }

        /// <summary>
        /// 提交检验单明细
        /// </summary>
        public void CheckMassDetail(ic_t_check_mass_detail model)
        {
            // Detail rows are inserted the same way. GetPreItemDetail and GetCheckMass then pick
            // the one with the highest flow_id per sheet and item.
            Db.Insert(model, "flow_id");
        }

        /// <summary>
        /// 获取验货记录，附该商品最近一次检验明细
        /// </summary>
        public DataTable GetCheckMass(string sheet_no, int row)
        {
            // Records are listed newest first and limited to row. Each one is joined to the latest
            // detail of its item on the sheet, so several records of one item show the same detail
            // figures.
            var sql = @"select top (@row) a.flow_id,
                   a.sheet_no,
                   a.item_no,
                   c.item_name,
                   a.mark,
                   a.img_url1,
                   a.img_url2,
                   a.img_url3,
                   CONVERT(varchar(100), a.create_time, 20)    as create_time,
                   a.oper_id,
                   o.oper_name,
                   d.unit_no,
                   CONVERT(DECIMAL(13, 2), d.cg_qty)           as cg_qty,
                   CONVERT(DECIMAL(13, 2), d.check_qty)        as check_qty,
                   CONVERT(DECIMAL(13, 2), d.check_rate)       as check_rate,
                   CONVERT(DECIMAL(13, 2), d.unqualified_qty)  as unqualified_qty,
                   CONVERT(DECIMAL(13, 2), d.unqualified_rate) as unqualified_rate,
                   CONVERT(DECIMAL(13, 2), d.content1_rate)    as content1_rate,
                   CONVERT(DECIMAL(13, 2), d.content2_rate)    as content2_rate,
                   CONVERT(DECIMAL(13, 2), d.content3_rate)    as content3_rate,
                   CONVERT(DECIMAL(13, 2), d.query1_qty)       as query1_qty,
                   CONVERT(DECIMAL(13, 2), d.query1_rate)      as query1_rate,
                   CONVERT(DECIMAL(13, 2), d.query2_qty)       as query2_qty,
                   CONVERT(DECIMAL(13, 2), d.query2_rate)      as query2_rate,
                   CONVERT(DECIMAL(13, 2), d.query3_qty)       as query3_qty,
                   CONVERT(DECIMAL(13, 2), d.query3_rate)      as query3_rate,
                   CONVERT(DECIMAL(13, 2), d.query4_qty)       as query4_qty,
                   CONVERT(DECIMAL(13, 2), d.query4_rate)      as query4_rate,
                   d.img_url1                                  as detail_img_url1,
                   d.img_url2                                  as detail_img_url2,
                   d.img_url3                                  as detail_img_url3
            from ic_t_check_mass as a with(nolock)
                     left join bi_t_item_info as c with(nolock) on a.item_no = c.item_no
                     left join sa_t_mobile_oper as o with(nolock) on a.oper_id = o.oper_id
                     left join ic_t_check_mass_detail as d with(nolock) on d.flow_id =
                        (select max(flow_id) from ic_t_check_mass_detail with(nolock)
                         where sheet_no = a.sheet_no and item_no = a.item_no)
            where a.sheet_no = @sheet_no
            order by a.create_time desc";
            return Db.ExecuteToTable(sql, new[] { Param("@row", row), Param("@sheet_no", sheet_no) });
        }

        #endregion

        #region 协调员：入库单

        /// <summary>
        /// 获取入库单列表，type 为采购类型（sale_way），为空时不限
        /// </summary>
        public DataTable Get_Cg_Order_Main(DateTime begin, DateTime end, string key, string row, string type, string oper_id)
        {
            // The call passes oper_id before type, the reverse of this method's own parameter
            // order.
            return new CgAssService(Db).GetCgOrderMain(begin, end, key, row, oper_id, type);
        }

        /// <summary>
        /// 获取入库单详情，表头加确认供应的经手人
        /// </summary>
        public CgOrderDetailMod Get_Cg_Order_Detail(string sheet_no)
        {
            // approve_flag and work_man are read straight from co_t_order_main and placed on
            // model.hand; work_man holds the name that CgCommit writes.
            var model = new CgAssService(Db).GetCgOrderDetail(sheet_no);
            var dt = Db.ExecuteToTable("select approve_flag, work_man from co_t_order_main with(nolock) where sheet_no = @sheet_no",
                new[] { Param("@sheet_no", sheet_no) });
            model.hand.approve_flag = dt.FirstOrDefault("approve_flag");
            model.hand.work_man = dt.FirstOrDefault("work_man");
            return model;
        }

        #endregion

        #region 协调员：上架单

        /// <summary>
        /// 获取上架单列表
        /// </summary>
        public DataTable Get_PutShelf(DateTime begin, DateTime end, string key)
        {
            // Detail lines are left-joined, so a sheet without lines still appears with item_num 0
            // and shelf_qty 0. key is matched against the sheet number, the inbound sheet number
            // or the supplier name.
            var sql = @"select a.sheet_no,
                   CONVERT(varchar(100), a.oper_date, 23)                as oper_date,
                   a.branch_no,
                   br.branch_name,
                   a.sup_no,
                   s.sup_name,
                   a.in_sheet_no,
                   o.oper_name,
                   count(d.item_no)                                      as item_num,
                   CONVERT(DECIMAL(13, 2), isnull(sum(d.shelf_qty), 0)) as shelf_qty
            from ic_t_put_shelf_main as a with(nolock)
                     left join ic_t_put_shelf_detail as d with(nolock) on a.sheet_no = d.sheet_no
                     left join bi_t_branch_info as br with(nolock) on a.branch_no = br.branch_no
                     left join bi_t_supcust_info as s with(nolock) on a.sup_no = s.supcust_no
                     left join sa_t_operator_i as o with(nolock) on a.oper_id = o.oper_id
            where a.oper_date >= @begin
              and a.oper_date <= @end
              and (a.sheet_no like '%' + @key + '%' or a.in_sheet_no like '%' + @key + '%' or s.sup_name like '%' + @key + '%')
            group by a.sheet_no, a.oper_date, a.branch_no, br.branch_name, a.sup_no, s.sup_name, a.in_sheet_no, o.oper_name
            order by a.oper_date desc, a.sheet_no";
            // Both dates pass through ValueHelper.ToMinTime and ToMaxTime before the inclusive
            // comparisons.
            return Db.ExecuteToTable(sql, new[]
            {
                Param("@begin", ValueHelper.ToMinTime(begin)), Param("@end", ValueHelper.ToMaxTime(end)), Param("@key", key)
            });
        }

        /// <summary>
        /// 获取上架单详情
        /// </summary>
        public DataTable Get_PutShelf_Detail(string sheet_no)
        {
            // Lines keep flow_id order, and items missing from bi_t_item_info still appear with
            // empty names.
            var sql = @"select d.sheet_no,
                   d.item_no,
                   i.item_name,
                   i.item_subno,
                   i.item_size,
                   d.unit_no,
                   CONVERT(DECIMAL(13, 2), d.shelf_qty) as shelf_qty,
                   d.location_no,
                   d.batch_num
            from ic_t_put_shelf_detail as d with(nolock)
                     left join bi_t_item_info as i with(nolock) on d.item_no = i.item_no
            where d.sheet_no = @sheet_no
            order by d.flow_id";
            return Db.ExecuteToTable(sql, new[] { Param("@sheet_no", sheet_no) });
        }

        /// <summary>
        /// 获取上架汇总：操作员所属供应商的商品上架数量，按供应商、商品汇总
        /// </summary>
        public DataTable Get_PutShelfs(DateTime begin, DateTime end, string key, string oper_id)
        {
            // A sheet counts when its supplier is the operator itself or linked to it in
            // sa_t_mobile_data_main. Quantities are summed per supplier, item and unit, and
            // sheet_num counts each sheet once.
            var sql = @"select a.sup_no,
                   s.sup_name,
                   d.item_no,
                   i.item_name,
                   d.unit_no,
                   count(distinct a.sheet_no)            as sheet_num,
                   CONVERT(DECIMAL(13, 2), sum(d.shelf_qty)) as shelf_qty
            from ic_t_put_shelf_main as a with(nolock)
                     inner join ic_t_put_shelf_detail as d with(nolock) on a.sheet_no = d.sheet_no
                     left join bi_t_item_info as i with(nolock) on d.item_no = i.item_no
                     left join bi_t_supcust_info as s with(nolock) on a.sup_no = s.supcust_no
            where a.oper_date >= @begin
              and a.oper_date <= @end
              and (EXISTS(select * from sa_t_mobile_data_main as dd
                          where a.sup_no = dd.supcust_no and dd.oper_id = @oper_id)
                or a.sup_no = @oper_id)
              and (d.item_no like '%' + @key + '%' or i.item_name like '%' + @key + '%')
            group by a.sup_no, s.sup_name, d.item_no, i.item_name, d.unit_no
            order by a.sup_no, d.item_no";
            return Db.ExecuteToTable(sql, new[]
            {
                Param("@begin", ValueHelper.ToMinTime(begin)), Param("@end", ValueHelper.ToMaxTime(end)),
                Param("@oper_id", oper_id), Param("@key", key)
            });
        }

        #endregion

        private static IDbDataParameter Param(string name, object value)
        {
            // Null values are sent as empty strings, so a null key or sheet number behaves like an
            // empty one in the filters above.
            return new SqlParameter(name, value ?? "");
        }
    }
}
