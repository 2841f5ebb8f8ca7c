/*
 * Serves the mobile purchasing screens. It reads and writes purchase-plan lines, the quotes
 * suppliers enter against them, order headers and lines, price reports, weighing records and
 * operator passwords, all through one shared DBContext. Most reads are keyed on the latest plan
 * sheet, meaning the largest ph_sheet_no in co_t_cg_order_detail. Supplier quote rows in
 * co_t_cg_order_app_detail tie to that sheet, while rows with an empty or null ph_sheet_no form a
 * separate pre-purchase pool. Every value reaches SQL through Param, which turns null into an
 * empty string. The methods that write several rows open a transaction on the context and always
 * close the connection afterwards.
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
    public class CgAssService
    {
        /// <summary>
        /// Shared by every method, so the transaction that CreatePreOrder and AddOrder open also
        /// covers the counter updates GetNewOrderCode makes on the same context, and a rollback
        /// undoes them together.
        /// </summary>
        private readonly DBContext Db;

        public CgAssService(DBContext _Db)
        {
            Db = _Db;
        }

        #region 采购助手

        /// <summary>
        /// 按类别汇总
        /// </summary>
        /// <param name="sup_no"></param>
        /// <returns></returns>
        public DataTable GetItemClsSum(string sup_no)
        {
            // Counts the distinct items and sums the planned quantity per top-level class on the
            // latest plan sheet. A class code such as 0103 rolls up to the two-character class 01.
            // The filter on s.supcust_no turns the left join into a match, so only items listed in
            // the supplier's bind_item string (entries ending in ';') are counted. The HAVING
            // clause drops items whose top-level class has no row.
            var sql =
                @"SELECT c.item_clsno,
                   c.item_clsname,
                   COUNT(DISTINCT i.item_no)              cls_count,
                   CONVERT(DECIMAL(13, 2), SUM(d.cg_qty)) cg_num
            FROM Dbo.co_t_cg_order_detail d
                     LEFT JOIN Dbo.bi_t_item_info i ON i.item_no = d.item_no
                     LEFT JOIN Dbo.bi_t_item_cls c ON c.item_clsno = SUBSTRING(i.item_clsno, 1, 2)
                AND LEN(c.item_clsno) = 2
                     LEFT JOIN Dbo.bi_t_supcust_bind_item s ON s.supcust_no = @sup_no
                AND s.bind_item LIKE '%' + d.item_no + ';%'
            WHERE d.ph_sheet_no = (SELECT MAX(ph_sheet_no)
                                   FROM Dbo.co_t_cg_order_detail)
              AND s.supcust_no IS NOT NULL
            GROUP BY c.item_clsno, c.item_clsname
            HAVING c.item_clsno IS NOT NULL ";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@sup_no", sup_no) });
            return dt;
        }
        
        /// <summary>
        /// 按类别汇总
        /// </summary>
        /// <param name="sup_no"></param>
        /// <returns></returns>
        public DataTable GetNewItemClsSum(string sup_no)
        {
            // Same roll-up as GetItemClsSum, but a class is kept only if at least one item on the
            // latest plan sheet has is_append = '1'. Inside such a class, all of the supplier's
            // bound items are still counted, including those not appended.
            var sql =
                @"SELECT c.item_clsno,
                   c.item_clsname,
                   COUNT(DISTINCT i.item_no) cls_count,
                   CONVERT(DECIMAL(13, 2), SUM(d.cg_qty)) cg_num
            FROM Dbo.co_t_cg_order_detail d
                     LEFT JOIN Dbo.bi_t_item_info i ON i.item_no = d.item_no
                     LEFT JOIN Dbo.bi_t_item_cls c ON c.item_clsno = SUBSTRING(i.item_clsno, 1, 2) AND LEN(c.item_clsno) = 2
                     LEFT JOIN Dbo.bi_t_supcust_bind_item s ON s.supcust_no = @sup_no AND s.bind_item LIKE '%' + d.item_no + ';%'
            WHERE d.ph_sheet_no = (SELECT MAX(ph_sheet_no)
                                   FROM Dbo.co_t_cg_order_detail)
              AND s.supcust_no IS NOT NULL
              and c.item_clsno in (
                select SUBSTRING(item_clsno, 1, 2)
                from bi_t_item_info
                where item_no in (select item_no
                                  from co_t_cg_order_detail
                                  where ph_sheet_no = (SELECT MAX(ph_sheet_no)
                                                       FROM Dbo.co_t_cg_order_detail)
                                    and is_append = '1'))
            GROUP BY c.item_clsno, c.item_clsname
            HAVING c.item_clsno IS NOT NULL";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@sup_no", sup_no) });
            return dt;
        }
        
        /// <summary>
        /// 根据订货通知单号获得采购单上商品信息列表图
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public DataTable GetCGItemDetail(List<string> sheet_no)
        {
            // Builds a numbered placeholder list such as @sheet_no0,@sheet_no1 so that each sheet
            // number binds as its own parameter. The trailing comma is cut off before the list
            // goes into the IN clause, so callers must pass at least one sheet number; with an
            // empty list the Substring call throws.
            string sheet = "";
            var pars = new List<IDbDataParameter>();
            sheet_no.ForEach(x =>
            {
                var name = "@sheet_no" + pars.Count;
                pars.Add(Param(name, x));
                sheet+= name+",";
            });
            // Sums order_qnty per item over every listed order, so an item on two sheets with 3
            // and 5 gives one row with 8.00.
            var sql =
                $@"select b.item_no, c.item_name, c.unit_no, CONVERT(DECIMAL(13,2),sum(order_qnty)) as real_qty
            from co_t_order_main as a
                     inner join co_t_order_child as b on a.sheet_no = b.sheet_no
                     inner join bi_t_item_info as c on b.item_no = c.item_no
            where a.sheet_no in ({sheet.Substring(0,sheet.Length-1)})
            group by b.item_no, c.item_name, c.unit_no";
            
            var dt = Db.ExecuteToTable(sql, pars.ToArray());
            return dt;
        }

        /// <summary>
        /// 获取采购订单列表
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public DataTable GetPreOrderList(DateTime begin, DateTime end, string row,string oper_id)
        {
            // Lists pre-orders (trans_no 'Y') that the operator may see. An operator sees an order
            // when its supplier is mapped to the operator in sa_t_mobile_data_main, or when the
            // operator id is itself the supplier number. A non-numeric row becomes TOP(0), which
            // returns nothing.
            string sql = @"select top (@row) a.sheet_no,CONVERT(varchar(100), a.oper_date, 23) as oper_date,b.sup_name,a.num1
            from co_t_order_main as a
            inner join bi_t_supcust_info as b on a.sup_no = b.supcust_no
            where (EXISTS(select *
                          from sa_t_mobile_data_main as dd
                          where a.sup_no = dd.supcust_no
                            and dd.oper_id = @oper_id)
                or a.sup_no = @oper_id) and a.oper_date >= @begin
                and a.oper_date <= @end 
                and a.trans_no = 'Y'";
            var dt = Db.ExecuteToTable(sql, new[]
            {
                Param("@row", ToTop(row)), Param("@oper_id", oper_id),
                Param("@begin", ValueHelper.ToMinTime(begin)), Param("@end", ValueHelper.ToMaxTime(end))
            });
            return dt;
        }

        /// <summary>
        /// 获取采购订单列表
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public DataTable GetCGOrderList(DateTime begin, DateTime end, string row, string oper_id)
        {
            // Same visibility and date rules as GetPreOrderList, but it returns purchase orders
            // (trans_no 'P') whose supplier record is flagged 'S'.
            string sql = @"select top (@row) a.sheet_no,CONVERT(varchar(100), a.oper_date, 23) as oper_date,b.sup_name,a.num1
            from co_t_order_main as a
            inner join bi_t_supcust_info as b on a.sup_no = b.supcust_no
            where (EXISTS(select *
                          from sa_t_mobile_data_main as dd
                          where a.sup_no = dd.supcust_no
                            and dd.oper_id = @oper_id)
                or a.sup_no = @oper_id) and a.oper_date >= @begin and a.oper_date <= @end 
                and a.trans_no = 'P' and supcust_flag = 'S'";
            var dt = Db.ExecuteToTable(sql, new[]
            {
                Param("@row", ToTop(row)), Param("@oper_id", oper_id),
                Param("@begin", ValueHelper.ToMinTime(begin)), Param("@end", ValueHelper.ToMaxTime(end))
            });
            return dt;
        }

        /// <summary>
        /// 获取预估采购单上商品列表
        /// </summary>
        /// <param name="key"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public DataTable GetPreCGItemDetail(string key,string row,string oper_id)
        {
            // Lists lines of the operator's pre-orders, newest first, matching the key against
            // item number, name or sub-number. A null key becomes an empty string, so the pattern
            // is '%%' and matches every non-null value. A line is hidden once a 'P' order whose
            // sheet_no equals the pre-order's branch_no holds the same item.
            var sql = @"select top(@row) b.item_no,
                                   c.item_name,
                                   c.unit_no,
                                   c.item_size,
                                   c.item_subno,
                                   CONVERT(DECIMAL(13, 2), b.in_price) as price,
                                   CONVERT(DECIMAL(13, 2), b.real_qty) as real_qty,
                                   a.sup_no,
                                   d.sup_name
                            from co_t_order_main as a
                                     INNER JOIN co_t_order_child as b on a.sheet_no = b.sheet_no
                                     INNER JOIN bi_t_item_info as c on b.item_no = c.item_no
                                     LEFT JOIN bi_t_supcust_info as d on a.sup_no = d.supcust_no
                            WHERE a.trans_no = 'Y'
                              and not exists(select *
                                             from co_t_order_main as a1
                                                      INNER JOIN co_t_order_child as b1 on a1.sheet_no = b1.sheet_no
                                             where a1.trans_no = 'P'
                                               and a1.sheet_no = a.branch_no
                                               and b1.item_no = b.item_no)
                              AND (EXISTS(select *
                                          from sa_t_mobile_data_main as dd
                                          where a.sup_no = dd.supcust_no
                                            and dd.oper_id = @oper_id)
                                or a.sup_no = @oper_id)
                              AND (b.item_no like '%' + @key + '%' or c.item_name like '%' + @key + '%' or c.item_subno like '%' + @key + '%')
                            order by a.oper_date desc";
            var dt = Db.ExecuteToTable(sql, new[]
            {
                Param("@row", ToTop(row)), Param("@oper_id", oper_id), Param("@key", key)
            });
            return dt;
        }

        /// <summary>
        /// 生成预估采购单
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="list"></param>
        public void CreatePreOrder(string supcust_no, List<CreatePreOrderModel> list, string oper_id)
        {
            // The transaction starts before the number is drawn, so a failed line insert also
            // rolls back the PO counter increment.
            Db.BeginTran();
            try
            {
                var sheet_no = GetNewOrderCode("PO");
                // Header of a pre-order: trans_no 'Y' marks it as the kind that GetPreOrderList
                // and GetPreCGItemDetail read. The unused text columns are set to empty strings,
                // not left null.
                var main = new co_t_order_main
                {
                    sheet_no = sheet_no,
                    p_sheet_no = "",
                    sup_no = supcust_no,
                    order_man = "",
                    oper_id = oper_id,
                    trans_no = "Y",
                    coin_code = "",
                    branch_no = "",
                    sale_way = "",
                    oper_date = DateTime.Now,
                    is_gen_pc = "",
                    is_change = ""
                };
                Db.Insert(main, "");


                // Each model row becomes one child line under the new sheet number. The model's
                // real_qty is written to order_qnty and its ret_qty to real_qty.
                list.ForEach(x => Db.ExecuteScalar(
                    "insert into co_t_order_child (sheet_no,item_no,order_qnty,real_qty,unit_no) values\r\n                (@sheet_no,@item_no,@order_qnty,@real_qty,@unit_no);",
                    new[]
                    {
                        Param("@sheet_no", sheet_no), Param("@item_no", x.item_no), Param("@order_qnty", x.real_qty),
                        Param("@real_qty", x.ret_qty), Param("@unit_no", x.unit_no)
                    }));

                Db.CommitTran();
            }
            catch (Exception)
            {
                // Undoes the header and any lines already inserted, then rethrows so the caller
                // still sees the failure.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        
        
        /// <summary>
        /// 新品列表
        /// </summary>
        /// <param name="sup_no"></param>
        /// <param name="item_clsno"></param>
        /// <returns></returns>
        public DataTable GetNewCGItemDetail(string sup_no, string item_clsno)
        {
            // Builds one row per appended item (is_append = '1') on the latest plan sheet that is
            // bound to the supplier. Subquery c sums the planned cg_qty per item. It also takes
            // unit and price from that item's newest detail row, the row numbered 1 by create_time
            // descending. The supplier's own quote in co_t_cg_order_app_detail supplies id,
            // real_cg_qty and sup_name, and its price replaces the plan price when present. For
            // example, a plan price of 4.00 with a quote of 3.50 shows 3.50, and with no quote it
            // shows 4.00.
            var sql =
                @" SELECT d.flow_id                         id,
                   c.item_no,
                   i.item_name,
                   c.unit_no,
                   i.item_size,
                   CASE
                       WHEN d.price IS NULL THEN CONVERT(DECIMAL(13, 2), c.price)
                       ELSE CONVERT(DECIMAL(13, 2), d.price)
                       END                           price,
                   CONVERT(DECIMAL(13, 2), c.cg_qty) plan_cg_qty,
                   CONVERT(DECIMAL(13, 2), d.cg_qty) real_cg_qty,
                   d.sup_name,
                   c.ph_sheet_no,
                   c.is_append
            FROM (
                     SELECT d.ph_sheet_no, d.is_append, d.item_no, t.unit_no, t.price, t.create_time, SUM(d.cg_qty) cg_qty
                     FROM Dbo.co_t_cg_order_detail d
                              LEFT JOIN (
                         SELECT *
                         FROM (
                                  SELECT *, ROW_NUMBER() OVER (PARTITION BY item_no ORDER BY create_time desc) rn
                                  FROM Dbo.co_t_cg_order_detail
                                  WHERE ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail)) t
                         WHERE t.rn = 1
                     ) t ON d.item_no = t.item_no AND t.ph_sheet_no = d.ph_sheet_no
                     WHERE d.ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail)
                     GROUP BY d.ph_sheet_no, d.item_no, t.unit_no, t.price, t.create_time, d.is_append) c
                     LEFT JOIN Dbo.co_t_cg_order_app_detail d
                               ON d.ph_sheet_no = c.ph_sheet_no AND c.item_no = d.item_no AND d.sup_no = @sup_no
                     LEFT JOIN Dbo.bi_t_item_info i ON c.item_no = i.item_no
                     LEFT JOIN Dbo.bi_t_supcust_bind_item b ON b.supcust_no = @sup_no AND b.bind_item LIKE '%' + c.item_no + ';%'
            WHERE 1 = 1
              AND b.supcust_no IS NOT NULL
              and c.is_append = '1'";
            // A class prefix filter; an empty item_clsno gives the pattern '%' and keeps every
            // class.
            sql += " AND i.item_clsno like @item_clsno + '%' ";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@sup_no", sup_no), Param("@item_clsno", item_clsno) });
            return dt;
        }

        /// <summary>
        /// Returns the number of appended lines on the latest plan sheet as a string. Lines are
        /// counted, so an item appearing twice counts twice.
        /// </summary>
        public string GetNewItemSum()
        {
            var sql = "select count(*) from co_t_cg_order_detail ";
            sql += "where  ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail) and is_append='1' ";

            var cnt = Db.ExecuteScalar(sql).ToString();
            return cnt;
        }

        /// <summary>
        /// Returns at most one item-master row matching both the item and the supplier, or an empty
        /// table.
        /// </summary>
        public DataTable GetSimpleInfo(string sup_no, string item_no)
        {
            var sql =
                @" SELECT Top(1) *
            FROM Dbo.bi_t_item_info
            WHERE  item_no=@item_no AND sup_no=@sup_no";


            var dt = Db.ExecuteToTable(sql, new[] { Param("@item_no", item_no), Param("@sup_no", sup_no) });
            return dt;
        }

        /// <summary>
        /// 获取采购商品信息
        /// </summary>
        /// <param name="sup_no"></param>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public DataTable GetCGItemInfo(string sup_no, string item_no)
        {
            var sql = @" SELECT COUNT(1)
FROM Dbo.co_t_cg_order_app_detail
WHERE  ph_sheet_no = (SELECT MAX(ph_sheet_no)
FROM Dbo.co_t_cg_order_detail)  AND item_no=@item_no AND sup_no=@sup_no ";
            // The cast relies on COUNT returning an int. A count above zero means this supplier
            // already quoted the item on the latest sheet.
            int cnt = (int) Db.ExecuteScalar(sql, new[] { Param("@item_no", item_no), Param("@sup_no", sup_no) });
            IDbDataParameter[] pars;
            if (cnt > 0)
            {
                // Returns the supplier's existing quote, with its flow_id as id, so that the
                // client edits that row.
                sql = @"SELECT TOP(1) a.flow_id id,a.ph_sheet_no,a.sup_no,a.item_no,a.item_name, a.unit_no,a.sup_name,b.item_size,
CONVERT(DECIMAL(13,2),a.price) price,CONVERT(DECIMAL(13,2),a.cg_qty) order_qnty
FROM Dbo.co_t_cg_order_app_detail a
inner join bi_t_item_info b on a.item_no = b.item_no
WHERE  ph_sheet_no = (SELECT MAX(ph_sheet_no)
FROM Dbo.co_t_cg_order_detail) AND a.item_no=@item_no AND a.sup_no=@sup_no ";
                pars = new[] { Param("@item_no", item_no), Param("@sup_no", sup_no) };
            }
            else
            {
                // With no quote yet, falls back to the item's newest plan line on the latest
                // sheet. The plan line is not filtered by supplier, and sup_name is returned
                // blank.
                sql = @"SELECT  TOP(1) a.flow_id id,a.ph_sheet_no,a.sup_no,a.item_no,a.item_name, a.unit_no,a.create_time,'' sup_name,
CONVERT(DECIMAL(13,2),a.price) price,CONVERT(DECIMAL(13,2),a.cg_qty) order_qnty,b.item_size
FROM Dbo.co_t_cg_order_detail a
inner join bi_t_item_info b on a.item_no = b.item_no
WHERE  ph_sheet_no = (SELECT MAX(ph_sheet_no)
FROM Dbo.co_t_cg_order_detail)
AND a.item_no=@item_no
ORDER BY create_time DESC";
                pars = new[] { Param("@item_no", item_no) };
            }

            var dt = Db.ExecuteToTable(sql, pars);
            return dt;
        }


        /// <summary>
        /// Adds a supplier quote for the latest plan sheet and refuses a second quote for the same
        /// supplier and item. The check and the insert are separate statements without a
        /// transaction.
        /// </summary>
        public void AddCGItem(co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT count(1) 
            FROM Dbo.co_t_cg_order_app_detail
            WHERE ph_sheet_no=(SELECT MAX(ph_sheet_no)
            FROM Dbo.co_t_cg_order_detail)
            AND sup_no=@sup_no 
            AND item_no=@item_no";
            int cnt = (int) Db.ExecuteScalar(sql, new[] { Param("@sup_no", detail.sup_no), Param("@item_no", detail.item_no) });
            if (cnt > 0)
            {
                throw new Exception($"商品:[{detail.item_name}],已录入,无需重复录入");
            }

            // The quote is stamped with server time, which later orders the quotes newest first in
            // GetYCGDetail.
            detail.create_time = DateTime.Now;
            Db.Insert(detail, "flow_id");
        }

        /// <summary>
        /// Inserts a quote like AddCGItem but skips the duplicate check, so repeated calls create
        /// several rows for the same supplier and item.
        /// </summary>
        public void AddCGItemMany(co_t_cg_order_app_detail detail)
        {
            detail.create_time = DateTime.Now;
            Db.Insert(detail, "flow_id");
        }

        public void ModifyCGItem(co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT flow_id
            FROM Dbo.co_t_cg_order_app_detail
            WHERE ph_sheet_no=(SELECT MAX(ph_sheet_no)
            FROM Dbo.co_t_cg_order_detail)
            AND sup_no=@sup_no 
            AND item_no=@item_no";
            // Convert.ToInt64 maps a null scalar (no matching row) to 0, which is why zero means
            // not found. Only the first flow_id is used if more than one row matches.
            detail.flow_id = Convert.ToInt64(Db.ExecuteScalar(sql, new[] { Param("@sup_no", detail.sup_no), Param("@item_no", detail.item_no) }));
            if (detail.flow_id == 0)
            {
                throw new Exception("该商品信息未找到");
            }

            // Updates by flow_id, and only unit_no, sup_name, price and cg_qty change; the sheet,
            // supplier and item keys stay as stored.
            Db.Update(detail, "flow_id", "unit_no,sup_name,price,cg_qty");
        }

        /// <summary>
        /// Looks up the supplier's quote for the item on the latest plan sheet. When it returns
        /// false, detail is a fresh empty object rather than null, so callers may read it either
        /// way.
        /// </summary>
        public bool ExistItem(string supcust_no, string item_no, out co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT *
            FROM Dbo.co_t_cg_order_app_detail
            WHERE ph_sheet_no=(SELECT MAX(ph_sheet_no)
            FROM Dbo.co_t_cg_order_detail)
            AND sup_no=@sup_no 
            AND item_no=@item_no";
            detail = Db.ExecuteToModel<co_t_cg_order_app_detail>(sql, new[] { Param("@sup_no", supcust_no), Param("@item_no", item_no) });
            if (detail == null || detail.flow_id == 0)
            {
                detail = new co_t_cg_order_app_detail();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取预采购汇总
        /// </summary>
        /// <param name="sup_no"></param>
        /// <returns></returns>
        public DataTable GetPreCGSum(string sup_no)
        {
            // Rolls up the supplier's pre-purchase pool, meaning quotes with no plan sheet, by
            // top-level class. It has no HAVING filter, so items without a matching two-character
            // class appear under a null class row.
            var sql =
                @"SELECT c.item_clsno,
                   c.item_clsname,
                   COUNT(DISTINCT i.item_no)              cls_count,
                   CONVERT(DECIMAL(13, 2), SUM(d.cg_qty)) cg_num
            FROM Dbo.co_t_cg_order_app_detail d
                     LEFT JOIN Dbo.bi_t_item_info i ON i.item_no = d.item_no
                     LEFT JOIN Dbo.bi_t_item_cls c ON c.item_clsno = SUBSTRING(i.item_clsno, 1, 2) AND LEN(c.item_clsno) = 2
                     LEFT JOIN Dbo.bi_t_supcust_bind_item b ON b.bind_item LIKE '%' + d.item_no + ';%' AND b.supcust_no = d.sup_no
            WHERE (d.ph_sheet_no IS NULL OR d.ph_sheet_no = '')
              AND d.sup_no = @sup_no
              AND b.supcust_no IS NOT NULL
            GROUP BY c.item_clsno, c.item_clsname";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@sup_no", sup_no) });
            return dt;
        }

        /// <summary>
        /// 获取预采购商品信息
        /// </summary>
        /// <param name="sup_no"></param>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public DataTable GetPreCGItemInfo(string sup_no, string item_no)
        {
            // Returns the supplier's pre-purchase entry for the item, with item_name taken from
            // the item master.
            var sql = @"SELECT d.flow_id      id,
               d.ph_sheet_no,
               d.sup_no,
               d.item_no,
               i.item_name,
               d.unit_no,
               d.sup_name,
               CONVERT(DECIMAL(13, 2), d.price)  price,
               CONVERT(DECIMAL(13, 2), d.cg_qty) cg_qty
        FROM Dbo.co_t_cg_order_app_detail d
                 LEFT JOIN Dbo.bi_t_item_info i ON i.item_no = d.item_no
        WHERE (d.ph_sheet_no IS NULL OR d.ph_sheet_no = '')";
            sql += @"  AND d.item_no=@item_no  ";
            sql += @"  AND d.sup_no=@sup_no ";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@item_no", item_no), Param("@sup_no", sup_no) });
            if (dt.Rows.Count < 1)
            {
                // With no entry yet, returns a template row from the item master. The supplier
                // number is echoed back, and the ids, supplier name and quantity are blank, so the
                // client can fill in a new entry. An unknown item gives an empty table.
                sql = @"SELECT ''                    flow_id,
                       ''                             ph_sheet_no,
                       @sup_no                     sup_no,
                       item_no,
                       item_name,
                       unit_no,
                       ''                             sup_name,
                       CONVERT(DECIMAL(13, 2), price) price,
                       ''                             cg_qty
                FROM Dbo.bi_t_item_info
                WHERE item_no = @item_no";
                dt = Db.ExecuteToTable(sql, new[] { Param("@sup_no", sup_no), Param("@item_no", item_no) });
            }

            return dt;
        }

        /// <summary>
        /// Adds an entry to the supplier's pre-purchase pool, allowing at most one entry per
        /// supplier and item. The entry must carry an empty or null ph_sheet_no to be found again
        /// by the Pre methods.
        /// </summary>
        public void AddPreCGItem(co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT count(1)
            FROM Dbo.co_t_cg_order_app_detail
            WHERE (ph_sheet_no IS NULL OR ph_sheet_no = '')
              AND sup_no = @sup_no
              AND item_no = @item_no";
            int cnt = (int) Db.ExecuteScalar(sql, new[] { Param("@sup_no", detail.sup_no), Param("@item_no", detail.item_no) });
            if (cnt > 0)
                throw new RenritroException("单据已存在");


            detail.create_time = System.DateTime.Now;
            Db.Insert(detail, "flow_id");
        }

        /// <summary>
        /// Pre-purchase counterpart of ModifyCGItem: a null scalar becomes 0 and throws not found.
        /// Otherwise only the four editable columns change on the row with that flow_id.
        /// </summary>
        public void ModifyPreCGItem(co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT flow_id
            FROM Dbo.co_t_cg_order_app_detail
            WHERE (ph_sheet_no IS NULL OR ph_sheet_no='')
              AND sup_no=@sup_no 
              AND item_no=@item_no";
            detail.flow_id = Convert.ToInt64(Db.ExecuteScalar(sql, new[] { Param("@sup_no", detail.sup_no), Param("@item_no", detail.item_no) }));
            if (detail.flow_id == 0)
            {
                throw new Exception("该商品信息未找到");
            }

            Db.Update(detail, "flow_id", "unit_no,sup_name,price,cg_qty");
        }

        /// <summary>
        /// Pre-purchase counterpart of ExistItem. On false, detail is an empty object, never null.
        /// </summary>
        public bool ExistPreItem(string supcust_no, string item_no, out co_t_cg_order_app_detail detail)
        {
            string sql = @"SELECT *
            FROM Dbo.co_t_cg_order_app_detail
            WHERE (ph_sheet_no IS NULL OR ph_sheet_no='')
              AND sup_no=@sup_no 
              AND item_no=@item_no";
            detail = Db.ExecuteToModel<co_t_cg_order_app_detail>(sql, new[] { Param("@sup_no", supcust_no), Param("@item_no", item_no) });
            if (detail == null || detail.flow_id == 0)
            {
                detail = new co_t_cg_order_app_detail();
                return false;
            }

            return true;
        }

        #endregion

        #region 预采购

        /// <summary>
        /// 预采购单列表
        /// </summary>
        /// <param name="item_clsno"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public DataTable GetYCGItem(string item_clsno, string key)
        {
            // For each item on the latest plan sheet, plan_qty is the planned total and cg_qty is
            // the total quoted by all suppliers. wait_qty is what is still uncovered. For example,
            // a plan of 100 with quotes of 30 and 20 gives cg_qty 50 and wait_qty 50, and with no
            // quotes cg_qty is 0 and wait_qty 100. Matching is on both item name and item number,
            // so a renamed item does not pick up its quotes. The largest plans come first.
            var sql =
                @"select a.item_name,
                   a.item_no,
                   a.unit_no,
                   a.plan_qty,
                   isnull(b.cg_qty, 0)              as cg_qty,
                   a.plan_qty - isnull(b.cg_qty, 0) as wait_qty,
                   item_clsno
            from (
                     select item_name, item_no, unit_no, sum(isnull(cg_qty, 0)) as plan_qty
                     from co_t_cg_order_detail
                     where ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail)
                     group by item_name, item_no, unit_no) as a
                     left join
                 (select item_name, item_no, sum(isnull(cg_qty, 0)) as cg_qty
                  from co_t_cg_order_app_detail
                  where ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail)
                  group by item_name, item_no) as b on a.item_name = b.item_name and a.item_no = b.item_no
                     inner join bi_t_item_info as c on a.item_name = c.item_name and a.item_no = c.item_no
            where c.item_clsno like @item_clsno + '%' and (c.item_no like '%' + @key + '%'
               or c.item_name
                like '%' + @key + '%')
            order by plan_qty desc";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@item_clsno", item_clsno), Param("@key", key) });
            return dt;
        }

        /// <summary>
        /// 获取预采购商品详情
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public GetYCGDetailModel GetYCGDetail(string item_no)
        {
            // The header combines the item master fields with the item's planned total on the
            // latest sheet. hand is null when the item is not on that sheet.
            var sql =
                @"select a.item_no,a.item_name,a.item_size,a.unit_no,b.plan_qty from
            (select item_name,item_no,item_size,unit_no from bi_t_item_info) a
            inner join 
            (select item_name,item_no,sum(isnull(cg_qty,0)) as plan_qty from co_t_cg_order_detail
            where ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail)
            group by item_name,item_no ) b on a.item_name = b.item_name and a.item_no = b.item_no
            where a.item_no = @item_no";
            var hand = Db.ExecuteToModel<GetYCGDetailHand>(sql, new[] { Param("@item_no", item_no) });
            // The body lists every supplier quote for the item on the latest sheet, newest first.
            sql =
                @"select item_no,item_name,unit_no,sup_name,cg_qty,
            price,detail_item_size,create_time from co_t_cg_order_app_detail
            where item_no = @item_no and ph_sheet_no = (SELECT MAX(ph_sheet_no) FROM Dbo.co_t_cg_order_detail) 
            order by create_time desc";
            var dtt = Db.ExecuteToTable(sql, new[] { Param("@item_no", item_no) });

            return new GetYCGDetailModel
            {
                hand = hand,
                list = dtt
            };
        }

        #endregion

        #region 新品报价

        /// <summary>
        /// Searches the item master by number or name and returns up to row items, with the price
        /// rounded to two places.
        /// </summary>
        public DataTable GetItemList(string key, string row)
        {
            var sql = @"select top(@row) item_no,
            item_name,unit_no,Convert(decimal(10,2),price) as price from bi_t_item_info
            where item_no like '%' + @key + '%' or item_name like '%' + @key + '%'";
            return Db.ExecuteToTable(sql, new[] { Param("@row", ToTop(row)), Param("@key", key) });
        }

        /// <summary>
        /// 扫描条码获取商品信息
        /// </summary>
        /// <param name="BarCode"></param>
        /// <returns></returns>
        public DataTable GetBarCode(string BarCode)
        {
            // The inner join on the item's supplier gives one row per ot_safe_account_flow record
            // of that supplier. A barcode can therefore return several rows, and an item whose
            // supplier has no such record returns none.
            var sql = @"select a.item_no,a.item_name,b.voucher_url1 as pt1,
            b.voucher_url2 as pt2,b.voucher_url3 as pt3,b.voucher_url4 as pt4,voucher_no 
            from bi_t_item_info as a
            inner join ot_safe_account_flow as b on a.sup_no = b.supcust_no
            where barcode = @barcode";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@barcode", BarCode) });
            return dt;
        }

        /// <summary>
        /// 报新价 
        /// </summary>
        /// <param name="model"></param>
        public void ReportNewPrice(ReportPriceModel model)
        {
            // Stores one price report stamped with server time. Null fields are stored as empty
            // strings through Param.
            var sql = @"insert into sa_t_report_price (item_no,item_name,oper_id,newprice,
            createDate,img_url1,img_url2,img_url3,memo,latitude,longitude) values
            (@item_no,@item_name,@oper_id,@newprice,
            @createDate,@img_url1,@img_url2,@img_url3,
            @memo,@latitude,@longitude)";
            Db.ExecuteScalar(sql, new[]
            {
                Param("@item_no", model.item_no), Param("@item_name", model.item_name), Param("@oper_id", model.oper_id),
                Param("@newprice", model.newprice), Param("@createDate", DateTime.Now),
                Param("@img_url1", model.img_url1), Param("@img_url2", model.img_url2), Param("@img_url3", model.img_url3),
                Param("@memo", model.memo), Param("@latitude", model.latitude), Param("@longitude", model.longitude)
            });
        }

        /// <summary>
        /// 报价清单
        /// </summary>
        /// <param name="key"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public DataTable GetReportPrice(string key, int row)
        {
            // row is an int, so it is interpolated straight into TOP. Only the search key goes in
            // as a parameter.
            var sql = $@"select top({row}) a.Id,a.item_no,
            a.item_name,c.unit_no,a.newprice,c.price,b.oper_name 
            from sa_t_report_price as a 
            inner join sa_t_operator_i as b on a.oper_id = b.oper_id
            inner join bi_t_item_info as c on a.item_no = c.item_no
            where a.item_name like '%' + @key + '%' or a.item_no like '%' + @key + '%' 
            or b.oper_name like '%' + @key + '%'";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@key", key) });
            return dt;
        }

        /// <summary>
        /// 报价单详情头部
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public GetReportListMod GetReportList(string item_no)
        {
            // Returns the item's current and base price as a header, with all price reports for
            // the item newest first as the body.
            var sql = @"select item_no,item_name,unit_no,price,base_price from bi_t_item_info
            where item_no = @item_no";
            var hand = Db.ExecuteToModel<ReportListItem>(sql, new[] { Param("@item_no", item_no) });

            var sql1 = @"select a.Id,a.newprice,b.oper_name,img_url1,img_url2,img_url3,latitude,longitude 
            from sa_t_report_price as a
            inner join sa_t_operator_i as b on a.oper_id = b.oper_id
            where a.item_no = @item_no
            order by createDate desc";
            var dtt = Db.ExecuteToTable(sql1, new[] { Param("@item_no", item_no) });

            return new GetReportListMod
            {
                hand = hand,
                body = dtt
            };
        }

        /// <summary>
        /// 报价详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReportPriceDetailMod GetReportDetail(int id)
        {
            // Returns one report with its operator name and the item's current price, base price
            // and unit. It yields no row, not an error, when the report, operator or item is
            // missing.
            var sql = @"select a.*,
                   b.oper_name,
                   c.price,
                   c.base_price,
                   c.unit_no
            from sa_t_report_price as a
                     inner join sa_t_operator_i as b on a.oper_id = b.oper_id
                     inner join bi_t_item_info as c on a.item_no = c.item_no
            where Id = @id";
            var dt = Db.ExecuteToModel<ReportPriceDetailMod>(sql, new[] { Param("@id", id) });
            return dt;
        }

        #endregion

        #region 供应商订单

        /// <summary>
        /// 根据时间获取订单列表
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public DataTable GetCgOrderMain(DateTime start_time, DateTime end_time, string key, string row, string oper_id, string sale_way = "")
        {
            // scan_qty counts an order's lines whose scan_flag is '0' or null, and an order with
            // no such lines shows 0. An empty sale_way disables that filter. The operator
            // visibility rule is the same as in GetPreOrderList.
            var sql =
                @"select top (@row) a.sheet_no,
                                CONVERT(varchar(100), a.oper_date, 23) as oper_date,
                                b.sup_name,
                                isnull(c.flag, 0)                      as scan_qty
            from co_t_order_main as a
                     inner join bi_t_supcust_info as b on a.sup_no = b.supcust_no
                     left join (select count(*) as flag, sheet_no
                                from co_t_order_child
                                where scan_flag = '0'
                                   or scan_flag is null
                                group by sheet_no) as c on a.sheet_no = c.sheet_no
            where a.trans_no = 'P'
              and (@sale_way = '' or a.sale_way = @sale_way)
              and a.sheet_no like '%' + @key + '%'
              and b.supcust_flag = 'S'
              and (EXISTS(select *
                          from sa_t_mobile_data_main as d
                          where a.sup_no = d.supcust_no
                            and d.oper_id = @oper_id)
                or a.sup_no = @oper_id)
              and a.oper_date >= @start_time
              and a.oper_date <= @end_time
            order by a.oper_date desc";
            var dtt = Db.ExecuteToTable(sql, new[]
            {
                Param("@row", ToTop(row)), Param("@key", key), Param("@oper_id", oper_id), Param("@sale_way", sale_way),
                Param("@start_time", ValueHelper.ToMinTime(start_time)), Param("@end_time", ValueHelper.ToMaxTime(end_time))
            });
            return dtt;
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        public CgOrderDetailMod GetCgOrderDetail(string sheet_no)
        {
            // The order's oper_id is looked up in the supplier table to get oper_name, which falls
            // back to an empty string.
            var sql =
                @"select a.sheet_no,a.branch_no,isnull(b.sup_name,'') as oper_name,a.oper_date,
            a.sup_no,c.sup_name,c.show_num,a.ask_no 
            from co_t_order_main as a
            left join bi_t_supcust_info as b on a.oper_id = b.supcust_no
            left join bi_t_supcust_info as c on a.sup_no = c.supcust_no
            where a.sheet_no = @sheet_no";
            var hand = Db.ExecuteToModel<GetCgOrderMainMod>(sql, new[] { Param("@sheet_no", sheet_no) });
            if (hand == null)
                throw new RenritroException(RestType.RestError, "数据不存在");

            // Lines with a null scan_flag are reported as flag 0.
            sql =
                @"select CONVERT(DECIMAL(13,2),a.order_qnty) as order_qnty,a.unit_no,a.pick_barcode,a.batch_num,
            isnull(a.scan_flag,0) as flag,a.item_no,b.item_name,b.item_subno
            from co_t_order_child as a
            inner join bi_t_item_info as b on a.item_no = b.item_no
            where sheet_no = @sheet_no";
            var dtt = Db.ExecuteToTable(sql, new[] { Param("@sheet_no", sheet_no) });
            return new CgOrderDetailMod
            {
                hand = hand,
                body = dtt
            };
        }

        public DataTable GetCgOrderDetailRange(List<string> sheet_no)
        {
            // Each sheet number binds as @sheet_no0, @sheet_no1 and so on. An empty list becomes
            // IN (''), so the query simply returns no rows.
            var pars = sheet_no.Select((x, i) => Param("@sheet_no" + i, x)).ToList();
            var names = pars.Count == 0 ? "''" : string.Join(",", pars.Select(p => p.ParameterName));
            var sql = $@"select a.sheet_no,
                   a.item_no,
                   a.order_qnty,
                   b.item_name,
                   b.unit_no,
                   c.voucher_url1,
                   c.voucher_url2,
                   c.voucher_no,
                   c.ms_other
            from co_t_order_child as a
                     inner join bi_t_item_info as b on a.item_no = b.item_no
                     left join ot_safe_account_flow as c on a.item_no = c.item_no and a.sheet_no = c.sheet_no
            where a.sheet_no in ({names})";
            var list = Db.ExecuteToList<GetCgOrderDetailRangeMod>(sql, pars.ToArray());

            // Merges the lines of all sheets by item and voucher fields and sums their quantities.
            // For example, item X with 2 on S1 and 3 on S2, both without vouchers, becomes one row
            // of 5 with an empty sheet_no. If both carry voucher_no V1, sheet_no becomes "S1,S2".
            // Lines with different voucher data stay as separate rows. unit_no is not part of the
            // key and is left unset.
            var dtran = list.GroupBy(x => new
            {
                x.item_no,
                x.item_name,
                x.voucher_url1,
                x.voucher_url2,
                x.voucher_no,
                x.ms_other
            }).Select(x =>
            {
                GetCgOrderDetailRangeMod M = new GetCgOrderDetailRangeMod();
                M.item_no = x.Key.item_no;
                M.item_name = x.Key.item_name;
                M.voucher_url1 = x.Key.voucher_url1;
                M.voucher_url2 = x.Key.voucher_url2;
                M.voucher_no = x.Key.voucher_no;
                M.ms_other = x.Key.ms_other;
                M.order_qnty = x.Sum(l => l.order_qnty);
                M.sheet_no = IsNullRange(x.Key.voucher_url1, x.Key.voucher_url2, x.Key.voucher_no, x.Key.ms_other)
                    ? ""
                    : string.Join(",", x.Select(l => l.sheet_no));
                return M;
            }).ToList();
            return ValueHelper.ToDataTable<GetCgOrderDetailRangeMod>(dtran);
        }
        
        /// <summary>
        /// Returns true only when every value is null, empty or whitespace; with no values at all
        /// it returns true.
        /// </summary>
        public static bool IsNullRange(params string[] value)
        {
            foreach (var s in value)
            {
                if (!string.IsNullOrWhiteSpace(s))
                    return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// The row shape used both to map the query in GetCgOrderDetailRange and to build its
        /// merged output table.
        /// </summary>
        public class GetCgOrderDetailRangeMod
        {
            public string sheet_no { get; set; }
            public string item_no { get; set; }
            public decimal order_qnty { get; set; }
            public string item_name { get; set; }
            public string unit_no { get; set; }
            public string voucher_url1 { get; set; }
            public string voucher_url2 { get; set; }
            public string voucher_no { get; set; }
            public string ms_other { get; set; }
        }
        
        /// <summary>
        /// 更新基准价
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="basePrice"></param>
        public void updateBasePrice(string item_no, decimal basePrice)
        {
            // Sets the item's base price, which GetReportList and GetReportDetail return next to
            // the reported prices.
            var sql = @"update bi_t_item_info set base_price = @base_price
            where item_no = @item_no;";
            Db.ExecuteScalar(sql, new[] { Param("@base_price", basePrice), Param("@item_no", item_no) });
        }

        /// <summary>
        /// 生成订货单
        /// </summary>
        /// <param name="model"></param>
        public void AddOrder(AddOrderModel model, string supcust_no)
        {
            // The transaction covers the counter draws and lookups made while the commands are
            // built, as well as the inserts run afterwards.
            Db.BeginTran();
            // One pair of orders is created per branch; items without a branch_no group together
            // under a null key.
            var branches = model.itemlist.GroupBy(x => x.branch_no).ToList();

            var commands = new List<KeyValuePair<string, IDbDataParameter[]>>();

            foreach (var branch in branches)
            {
                string sheet_no = GetNewOrderCode("SS");
                string sheet_no_p = GetNewOrderCode("PO");

                // Every order in this call is linked to the newest ic_t_pspc_main sheet, or to an
                // empty string when that table has no rows.
                object ph_sheet_no =
                    Db.ExecuteScalar(@"SELECT TOP 1 sheet_no FROM Dbo.ic_t_pspc_main ORDER BY oper_date DESC") ?? "";

                // The 'S' order: its supplier is the model's cust_no, and its total is the sum of
                // price times quantity for this branch. For example, 4 at 2.50 and 10 at 1.00
                // gives 20.00.
                commands.Add(new KeyValuePair<string, IDbDataParameter[]>(
                    @"insert into co_t_order_main 
                    (sheet_no,p_sheet_no,sup_no,order_man,oper_id,oper_date,valid_date,total_amount,trans_no,
                    approve_flag,coin_code,branch_no,sale_way,approve_man,approve_date,is_gen_pc,is_change,memo,ph_sheet_no) values
                    (@sheet_no,'',@sup_no,'',@oper_id,@oper_date,@valid_date,
                    @total_amount,'S','1','RMB',@branch_no,'',@approve_man,
                    @approve_date,'','0','加单',@ph_sheet_no);",
                    new[]
                    {
                        Param("@sheet_no", sheet_no), Param("@sup_no", model.cust_no), Param("@oper_id", model.oper_id),
                        Param("@oper_date", DateTime.Now), Param("@valid_date", DateTime.Now),
                        Param("@total_amount", branch.Sum(x => x.sale_price * x.sale_qnty)), Param("@branch_no", branch.Key),
                        Param("@approve_man", model.oper_id), Param("@approve_date", DateTime.Now),
                        Param("@ph_sheet_no", ph_sheet_no)
                    }));

                var items = branch.ToList();
                if (items.Count() == 0) throw new RenritroException("sale_item空");

                for (int i = 0; i < items.Count(); i++)
                {
                    commands.Add(new KeyValuePair<string, IDbDataParameter[]>(
                        @"insert into co_t_order_child (sheet_no,item_no,unit_no,unit_factor,
                        in_price,order_qnty,sub_amount) values 
                        (@sheet_no,@item_no,@unit_no,
                        @unit_factor,@in_price,@order_qnty,
                        @sub_amount);",
                        new[]
                        {
                            Param("@sheet_no", sheet_no), Param("@item_no", items[i].item_no),
                            Param("@unit_no", items[i].unit_no), Param("@unit_factor", items[i].unit_factor),
                            Param("@in_price", items[i].sale_price), Param("@order_qnty", items[i].sale_qnty),
                            Param("@sub_amount", items[i].sale_price * items[i].sale_qnty)
                        }));
                }

                // The matching 'P' order holds the same lines and total under the supcust_no
                // argument, with p_sheet_no set to the linked plan sheet.
                commands.Add(new KeyValuePair<string, IDbDataParameter[]>(
                    @"insert into co_t_order_main 
                    (sheet_no,p_sheet_no,sup_no,order_man,oper_id,oper_date,valid_date,total_amount,trans_no,
                    approve_flag,coin_code,branch_no,sale_way,approve_man,approve_date,is_gen_pc,is_change,memo,ph_sheet_no) values
                    (@sheet_no,@p_sheet_no,@sup_no,'',@oper_id,@oper_date,@valid_date,
                    @total_amount,'P','1','RMB',@branch_no,'',@approve_man,
                    @approve_date,'','0','加单',@ph_sheet_no);",
                    new[]
                    {
                        Param("@sheet_no", sheet_no_p), Param("@p_sheet_no", ph_sheet_no), Param("@sup_no", supcust_no),
                        Param("@oper_id", model.oper_id), Param("@oper_date", DateTime.Now),
                        Param("@valid_date", DateTime.Now), Param("@total_amount", branch.Sum(x => x.sale_price * x.sale_qnty)),
                        Param("@branch_no", branch.Key), Param("@approve_man", model.oper_id),
                        Param("@approve_date", DateTime.Now), Param("@ph_sheet_no", ph_sheet_no)
                    }));

                for (int i = 0; i < items.Count(); i++)
                {
                    // The lines of the 'P' order also get a one-based sheet_sort in the order the
                    // items arrived.
                    commands.Add(new KeyValuePair<string, IDbDataParameter[]>(
                        @"insert into co_t_order_child (sheet_no,item_no,unit_no,unit_factor,
                        in_price,order_qnty,sub_amount,sheet_sort) values 
                        (@sheet_no,@item_no,@unit_no,
                        @unit_factor,@in_price,@order_qnty,
                        @sub_amount,@sheet_sort);",
                        new[]
                        {
                            Param("@sheet_no", sheet_no_p), Param("@item_no", items[i].item_no),
                            Param("@unit_no", items[i].unit_no), Param("@unit_factor", items[i].unit_factor),
                            Param("@in_price", items[i].sale_price), Param("@order_qnty", items[i].sale_qnty),
                            Param("@sub_amount", items[i].sale_price * items[i].sale_qnty),
                            Param("@sheet_sort", i + 1)
                        }));
                }

                // Runs update_sale_barcode on the 'S' order only after its lines are queued,
                // because it works on the inserted lines.
                commands.Add(new KeyValuePair<string, IDbDataParameter[]>(
                    "execute update_sale_barcode @sheet_no",
                    new[] { Param("@sheet_no", sheet_no) }));
            }

            try
            {
                // The queued commands run in order, header before lines, branch after branch; the
                // first failure rolls back everything.
                commands.ForEach(c => Db.ExecuteScalar(c.Key, c.Value));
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

        /// <summary>
        /// 获取新单据号
        /// </summary>
        /// <returns></returns>
        internal string GetNewOrderCode(string sheet_id)
        {
            // Reads the running counter for this prefix and returns an empty string when the
            // prefix has no row.
            var sql = "select sheet_value from sys_t_sheet_no  where sheet_id='" + sheet_id + "'";
            var obj = Db.ExecuteScalar(sql);

            if (obj == null)
            {
                return "";
            }

            int sheet_value;
            // A value that does not parse counts as 0, so the next number is 1.
            int.TryParse(obj.ToString(), out sheet_value);
            sheet_value++;
            // The counter wraps after 9999 back to 0, keeping the suffix to four digits.
            if (sheet_value > 9999) sheet_value = 0;
            sql = "update sys_t_sheet_no set sheet_value=" + sheet_value + " where sheet_id='" + sheet_id + "'";
            Db.ExecuteScalar(sql);
            // For example, prefix PO with stored value 41 writes 42 and returns PO00, then today's
            // yyMMdd, then 0042.
            return sheet_id + "00" + DateTime.Now.ToString("yyMMdd") + sheet_value.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 采购配货
        /// </summary>
        /// <param name="pick_barcode"></param>
        /// <param name="oper_id"></param>
        public void ScanOrder(string pick_barcode, string oper_id)
        {
            string sql1 =
                @"select a.*, b.item_name
            from ot_weighing_task a
                     left join bi_t_item_info b on a.item_no = b.item_no
            where a.barcode = @barcode";

            // The pick barcode must match exactly one weighing task; no match or several matches
            // throw.
            DataTable dt1 = Db.ExecuteToTable(sql1, new[] { Param("@barcode", pick_barcode) });
            if (dt1.Rows.Count == 1)
            {
                var dr = dt1.Rows[0];

                // The new id is the current maximum plus one, read just before the insert.
                int flow = GetFlow("ot_weighing");
                // Copies the task's identifying, unit and requirement fields. Quantity and weight
                // start at 0 for the weighing step to fill in.
                var ord = new ot_weighing
                {
                    flow_id = flow + 1,
                    create_time = System.DateTime.Now,
                    task_flow_id = Conv.ToDecimal(dr["flow_id"]),
                    rec_code = dr["rec_code"].ToString(),
                    bc_no = dr["bc_no"].ToString(),
                    item_no = dr["item_no"].ToString(),
                    item_name = dr["item_name"].ToString(),
                    unit_no = dr["unit_no"].ToString(),
                    order_unit = dr["order_unit"].ToString(),
                    bala_flag = dr["bala_flag"].ToString(),
                    need_qty = Conv.ToDecimal(dr["need_qty"]),
                    sup_no = dr["sup_no"].ToString(),
                    qty = 0,
                    weight = 0,
                    oper_date = System.DateTime.Now,
                    oper_id = oper_id,
                    jh = "",
                    group_no = "",
                    group_index = 0,
                    req_sheet_no = dr["req_sheet_no"].ToString(),
                    req_sheet_sort = Convert.ToInt32(dr["req_sheet_sort"]),
                    pick_rate = 1,
                    batch_num = dr["batch_num"].ToString()
                };
                Db.Insert(ord, "");
            }
            else
            {
                throw new RenritroException("条码异常");
            }
        }

        public int GetFlow(string tableName)
        {
            // Returns the largest flow_id in the table, or 0 for an empty table.
            string sql = $"select isnull(max(flow_id),0) as flow_id from " + tableName;
            return Convert.ToInt32(Db.ExecuteScalar(sql));
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpass"></param>
        /// <param name="newpass"></param>
        /// <param name="oper_id"></param>
        public void ChangePassword(string oldpass, string newpass, string oper_id)
        {
            string sql = @"select * from sa_t_mobile_oper
            where oper_id = @oper_id or login_no = @oper_id";
            // The operator is found by either oper_id or login_no, both matched against the same
            // value.
            var oper = Db.ExecuteToModel<sa_t_mobile_oper>(sql, new[] { Param("@oper_id", oper_id) });
            // A missing operator and a wrong old password both fail with the same message; a
            // stored null password counts as an empty string.
            if (oper == null || (oper.oper_pwd ?? "") != oldpass)
            {
                throw new RenritroException("旧密码有误");
            }

            string sql1 = @"update sa_t_mobile_oper set oper_pwd = @oper_pwd
            where oper_id = @oper_id or login_no = @oper_id";
            // The update uses the same oper_id or login_no match, so every matching row receives
            // the new password.
            Db.ExecuteScalar(sql1, new[] { Param("@oper_pwd", newpass), Param("@oper_id", oper_id) });
        }

        private static IDbDataParameter Param(string name, object value)
        {
            // Null values become an empty string, so no parameter is ever sent as null. An empty
            // key or class filter therefore acts as a match-all pattern.
            return new SqlParameter(name, value ?? "");
        }

        private static int ToTop(string row)
        {
            int top;
            // A non-numeric or empty row gives 0, which makes TOP(0) return no rows.
            int.TryParse(row, out top);
            return top;
        }
    }
}
