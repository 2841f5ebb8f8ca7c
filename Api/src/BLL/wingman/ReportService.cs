/*
 * Runs the sales, customer, partner, stock and loss reports as SQL over the sale, stock,
 * account-flow and processing tables. Each method returns a DataTable, and some also pass totals
 * out through out parameters. Methods taking a date_time string parse it into a DateFilter and let
 * SqlFilterHelper write the date condition into the SQL text. Methods taking begin and end
 * DateTimes embed ToMinTime and ToMaxTime strings instead. Row limits (datarow) and search keys go
 * in as SQL parameters, with null turned into an empty string, and GetMachLoss alone combines its
 * rows in C#.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 服务接口
    /// </summary>
    public class ReportService
    {
        private readonly DBContext Db;
        public ReportService(DBContext _Db)
        {
            this.Db = _Db;
        }
        /// <summary>
        /// 客户
        /// </summary>
        /// <param name="date_time">时间类型</param>
        /// <param name="datarow">查询行数</param>
        /// <param name="cost">成本</param>
        /// <returns></returns>
        public DataTable GetSaleSummary(string date_time, string datarow, out decimal cost)
        {
            // SqlFilterHelper.DateFilter returns a condition on the column named in its second
            // argument, which is pasted into the SQL text below.
            SqlFilterHelper sqlHelper = new SqlFilterHelper();
            // Enum.TryParse accepts a DateFilter member name, case-sensitively, or a numeric
            // string. Anything else raises RestError before any SQL runs.
            if (!Enum.TryParse(date_time, out DateFilter dateFilter))
                throw new RenritroException(RestType.RestError, "时间类型不存在");

            // The inner query sums sale_money per customer over the period. The outer query keeps
            // rows flagged 'C' with a positive sum, sorted largest first and cut to @datarow rows.
            string sql_detail = $@"select top(@datarow) c.sup_name,c.supcust_no,
            CONVERT(DECIMAL(13,2),ISNULL(a.cost_price_detail, 0))    cost_price_detail
            from (SELECT a.cust_no, sum(sale_money) cost_price_detail
                from sm_t_salesheet a
                left join sm_t_salesheet_detail b on a.sheet_no = b.sheet_no
                where {sqlHelper.DateFilter(dateFilter, "a.oper_date")}
                GROUP BY a.cust_no) a
            LEFT JOIN bi_t_supcust_info c on a.cust_no = c.supcust_no
                where c.supcust_flag = 'C' and a.cost_price_detail > 0
                order by a.cost_price_detail desc";
            // This total covers all sales in the period, without the 'C' flag or positive-sum
            // conditions of the list, so it need not equal the sum of the listed rows.
            string sql_count = $@"Select isnull(sum(sale_money), 0) as cost_money
                      from sm_t_salesheet a
                      left join sm_t_salesheet_detail b on a.sheet_no = b.sheet_no
                      where {sqlHelper.DateFilter(dateFilter, "a.oper_date")}";

            // isnull makes the scalar 0 rather than DBNull when no sales match, which the unboxing
            // cast to decimal needs.
            cost = (decimal)Db.ExecuteScalar(sql_count);
            // @datarow is declared as Int but carries the datarow text, which the provider
            // converts when the command runs.
            return Db.ExecuteToTable(sql_detail, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" }
            });
        }
        /// <summary>
        /// 商品
        /// </summary>
        public DataTable GetBestItemInfo(string date_time, string datarow, string key, out decimal s_qty, out decimal s_price)
        {
            // The totals start at 0 so they are set even when the summary yields nothing usable.
            s_qty = 0;
            s_price = 0;
            SqlFilterHelper sqlHelper = new SqlFilterHelper();
            if (!Enum.TryParse(date_time, out DateFilter dateFilter))
                throw new RenritroException(RestType.RestError, "时间类型不存在");
            //单头
            string sql_count = $@"select SUM(b.sale_qnty) s_qty,SUM(b.sale_money) s_price 
            from sm_t_salesheet a 
            INNER JOIN 
            (select a.sheet_no,a.sale_qnty,a.sale_money 
            from sm_t_salesheet_detail as a
            inner join bi_t_item_info as b on a.item_no=b.item_no
            where b.item_name like '%' + @key + '%') as b on a.sheet_no = b.sheet_no
            where {sqlHelper.DateFilter(dateFilter, "a.oper_date")}";
            // The key is wrapped in % on the SQL side, so a null or empty key matches every item
            // name and the totals cover the whole period.
            DataTable dt_count = Db.ExecuteToTable(sql_count, new IDbDataParameter[]
            {
                new SqlParameter("@key", key ?? "")
            });
            //商品明细
            string sql_detail = $@"select item_name, isnull(unit_no, '') as unit_no, s_qty, s_price
            from (select top (@datarow) CONVERT(DECIMAL(13, 2), SUM(a.sale_qnty))  as s_qty,
                                         b.unit_no,
                                         CONVERT(DECIMAL(13, 2), SUM(a.sale_money)) as s_price,
                                         b.item_name
                  from sm_t_salesheet_detail as a
                           inner join bi_t_item_info as b on a.item_no = b.item_no
                           inner join sm_t_salesheet as c on a.sheet_no = c.sheet_no
                  where b.item_name like '%' + @key + '%' 
                  and {sqlHelper.DateFilter(dateFilter, "c.oper_date")}
                  GROUP BY a.item_no, b.item_name, b.unit_no
                  ORDER BY s_qty desc, s_price DESC) as a
            ORDER BY s_qty desc, s_price DESC";
            // The inner TOP query picks the best sellers by quantity, then amount, grouped by
            // item_no, name and unit. The outer query drops item_no and repeats the ordering,
            // because the order of a derived table does not carry to the outer result.
            DataTable dt_detail = Db.ExecuteToTable(sql_detail, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" },
                new SqlParameter("@key", key ?? "")
            });
            //数据处理
            if (dt_count.Any())
            {
                // FirstOrDefault(column) is a DataTable extension returning text. When that text
                // is not a number, as when no line matched and SUM is null, the out value stays 0.
                if (decimal.TryParse(dt_count.FirstOrDefault("s_qty"), out decimal result_qty))
                    s_qty = result_qty;
                if (decimal.TryParse(dt_count.FirstOrDefault("s_price"), out decimal result_price))
                    s_price = result_price;
                return dt_detail;
            }
            else
                return dt_detail;
        }

        /// <summary>
        /// 客户表
        /// </summary>
        public DataTable GetCusSummary(string date_time, string datarow, out decimal cost_money, out decimal should_amount)
        {
            // Both totals start at 0 before the queries run.
            cost_money = 0;
            should_amount = 0;

            SqlFilterHelper sqlHelper = new SqlFilterHelper();
            // This check throws RenritroException without the RestType.RestError argument that the
            // other methods pass.
            if (!Enum.TryParse(date_time, out DateFilter dateFilter))
                throw new RenritroException("时间类型不存在");

            // One row with two totals. cost_money sums sale_money of approved sheets (approve_flag
            // '1'). should_amount is a subquery over rp_t_accout_payrec_flow for flag 'C', taking
            // sheet minus paid and filtered on that table's own oper_date.
            string sql_count = $@"select isnull(sum(sale_money), 0) AS cost_money,
                (select isnull(sum(sheet_amount) - sum(paid_amount), 0) from rp_t_accout_payrec_flow
                where supcust_flag = 'C' and {sqlHelper.DateFilter(dateFilter, "oper_date")}) AS should_amount
                from sm_t_salesheet a 
                left join sm_t_salesheet_detail b on a.sheet_no = b.sheet_no 
                where approve_flag = '1' and {sqlHelper.DateFilter(dateFilter, "a.oper_date")}";
            DataTable dt_count = Db.ExecuteToTable(sql_count);

            // The inner query sums per sheet and customer, and the outer query re-sums per
            // customer. The result is each 'C' customer's approved sales in the period, largest
            // first, with all such customers returned.
            string sql2 = $@"select al.sup_name,
                                       al.cust_no,
                                       sum(cost_price_detail)    as cost_price_detail
            from (
                    select c.sup_name,
                        a.cust_no,
                        CONVERT(DECIMAL(13, 2), ISNULL(a.cost_price_detail, 0))    cost_price_detail
                    from (SELECT a.sheet_no, a.cust_no, sum(sale_money) cost_price_detail
                        from sm_t_salesheet a
                                inner join sm_t_salesheet_detail b on a.sheet_no = b.sheet_no
                        where a.approve_flag = '1' AND {sqlHelper.DateFilter(dateFilter, "a.oper_date")}
                        GROUP BY a.cust_no, a.sheet_no) a
                            left join bi_t_supcust_info c on a.cust_no = c.supcust_no
                    where c.supcust_flag = 'C') as al
            group by al.sup_name, al.cust_no
            order by cost_price_detail desc";

            DataTable dt_detail = Db.ExecuteToTable(sql2);
            //数据处理
            if (dt_count.Rows.Count > 0)
            {
                // An aggregate without GROUP BY returns exactly one row, so this branch runs.
                // isnull keeps both values non-null for the unboxing casts.
                cost_money = (decimal)dt_count.Rows[0]["cost_money"];
                should_amount = (decimal)dt_count.Rows[0]["should_amount"];
                return dt_detail;


            }
            else
                return dt_detail;
        }
        /// <summary>
        /// 根据关键字搜索
        /// </summary>
        public DataTable GetSupSummary(string date_time, string datarow, string key, out decimal sub_amount, out decimal should_amount)
        {
            // Both totals start at 0 and keep that value if the summary returns no row.
            sub_amount = 0;
            should_amount = 0;

            SqlFilterHelper sqlHelper = new SqlFilterHelper();
            if (!Enum.TryParse(date_time, out DateFilter dateFilter))
                throw new RenritroException(RestType.RestError, "时间类型不存在");

            // Each derived table yields a single aggregate row, and joining ON 1 = 1 puts the two
            // totals side by side. sub_amount comes from approved stock sheets with trans_no 'A'.
            // should_amount comes from account flows flagged 'S'. Both are limited to partners
            // whose name or number contains the key.
            string sql_1 = $@"SELECT a.sub_amount,b.should_amount
            FROM (select isnull(SUM(sub_amount), 0) AS sub_amount
                  from ic_t_inout_store_master a
                           LEFT JOIN ic_t_inout_store_detail b on a.sheet_no = b.sheet_no
                           INNER JOIN bi_t_supcust_info c on a.supcust_no = c.supcust_no
                  where a.approve_flag = '1'
                    and trans_no = 'A' and (c.sup_name like '%' + @key + '%' or c.supcust_no like '%' + @key + '%') 
                    and {sqlHelper.DateFilter(dateFilter, "a.oper_date")}) AS a
                     INNER JOIN
                 (select isnull(sum(sheet_amount) - sum(paid_amount), 0) AS should_amount
                  from rp_t_accout_payrec_flow as a
                        INNER JOIN bi_t_supcust_info b on a.supcust_no = b.supcust_no
                  where trans_no = 'A' and (b.sup_name like '%' + @key + '%' or b.supcust_no like '%' + @key + '%') 
                    and a.supcust_flag = 'S'
                    and {sqlHelper.DateFilter(dateFilter, "oper_date")}) b ON 1 = 1";
            DataTable dt = Db.ExecuteToTable(sql_1, new IDbDataParameter[]
            {
                new SqlParameter("@key", key ?? "")
            });
            // Per partner, stock sheet amounts are left-joined to open account amounts, so a
            // partner with sheets but no flow rows shows 0 for should_amount_detail. Only partners
            // flagged 'S' that match the key are listed, top @datarow by sheet amount and then
            // open amount.
            string sql2 = $@"select top(@datarow) a.supcust_no,c.sup_name,
                   CONVERT(DECIMAL(13,2),ISNULL(a.sub_amount_detail, 0))     as sub_amount_detail,
                   CONVERT(DECIMAL(13,2),ISNULL(b.should_amount_detail, 0) ) as should_amount_detail
                    from(select a.supcust_no, SUM(b.sub_amount) sub_amount_detail
                          from ic_t_inout_store_master a
                          left join ic_t_inout_store_detail b on a.sheet_no = b.sheet_no
                          where a.approve_flag = '1'
                            and trans_no = 'A'
                            and {sqlHelper.DateFilter(dateFilter, "a.oper_date")}
                          GROUP BY a.supcust_no) a
                             LEFT JOIN(select supcust_no, sum(sheet_amount) - sum(paid_amount) should_amount_detail
                                       from rp_t_accout_payrec_flow
                                       where trans_no = 'A'
                                         and supcust_flag = 'S'
                                         and {sqlHelper.DateFilter(dateFilter, "oper_date")}
                                       GROUP BY supcust_no) b on a.supcust_no = b.supcust_no
                             left join bi_t_supcust_info c on a.supcust_no = c.supcust_no
                    where c.supcust_flag = 'S' and (c.sup_name like '%' + @key + '%' or c.supcust_no like '%' + @key + '%')
                    order by sub_amount_detail desc,should_amount_detail desc";
            // The same @key filters both the totals and the list, but only the list is capped by
            // @datarow.
            DataTable dt_detail = Db.ExecuteToTable(sql2, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" },
                new SqlParameter("@key", key ?? "")
            });
            //数据处理
            if (dt.Rows.Count > 0)
            {
                // The isnull in both subqueries keeps these values non-null for the unboxing
                // casts.
                sub_amount = (decimal)dt.Rows[0]["sub_amount"];
                should_amount = (decimal)dt.Rows[0]["should_amount"];


            }
            return dt_detail;


        }

        /// <summary>
        /// 最近未开单的客户
        /// </summary>
        public DataTable GetNoBusinessConcat(string datarow)
        {
            // Lists 'C' customers with the date of their last approved sale (style 23, yyyy-MM-dd)
            // and the days since then. A customer with no approved sale gets '-' in both columns
            // through the left join. Ordering on that date text means that, among customers with
            // sales, the one idle longest comes first.
            string sql = $@"select top(@datarow) a.sup_name,
                   isnull(CONVERT(varchar(100), date_time, 20), '-') date_time,
                   isnull(CONVERT(varchar(100), no_busi_days), '-')  no_busi_days
            from (select supcust_no, sup_name
                  from bi_t_supcust_info
                  where supcust_flag = 'C') as a
                     left join (select cust_no,
                                       CONVERT(varchar(100), MAX(approve_date), 23)  date_time,
                                       DATEDIFF(day, MAX(approve_date), GETDATE()) no_busi_days
                                from sm_t_salesheet
                                where approve_flag = '1'
                                GROUP BY cust_no) as b on a.supcust_no = b.cust_no
            order by date_time";
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" }
            });
        }
        /// <summary>
        /// 商品库存汇总
        /// </summary>
        public DataTable GetStockList(string item_clsno, string datarow, string key)
        {
            string cls_filter = "";
            // The class filter is added only when item_clsno is given, and it is a prefix match,
            // so '01' also takes classes 0101, 0102 and so on.
            if (!string.IsNullOrWhiteSpace(item_clsno))
                cls_filter = $"and a.item_clsno like @item_clsno + '%'";
            // Stock is summed over all branch rows per item. stock_amt multiplies cost_price by
            // stock_qty per branch row before summing, and an item without stock rows shows 0.
            // Only items whose display_flag is not '0' and whose name contains the key are listed.
            string sql = $@"SELECT top(@datarow) a.item_subno,
                                   a.item_name,
                                   a.unit_no,
                                   CONVERT(DECIMAL(13,2),isnull(sum(b.stock_qty), 0))              stock_qty,
                                   CONVERT(DECIMAL(13,2),isnull(sum(isnull(b.cost_price, 0) * 
                                   ISNULL(b.stock_qty, 0)), 0))                                    stock_amt
                            FROM bi_t_item_info a
                                     LEFT JOIN ic_t_branch_stock b ON a.item_no = b.item_no
                            WHERE a.display_flag <> '0' {cls_filter} and a.item_name like '%' + @key + '%'
                            GROUP BY a.item_subno, a.item_name, a.unit_no
                            order by stock_qty desc,stock_amt desc";
            // @item_clsno is always passed, but when cls_filter is empty the SQL never refers to
            // it.
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" },
                new SqlParameter("@item_clsno", item_clsno ?? ""),
                new SqlParameter("@key", key ?? "")
            });


        }


        /// <summary>
        /// 商品类别 
        /// </summary>
        public DataTable GetItemCls()
        {
            // Top-level classes are those with a two-character code, except '00'. An extra row
            // with an empty code and the name 全部 is added, and because '' sorts before every other
            // code it comes first. Its empty code, passed to GetStockList, means no class filter.
            string sql = $@"select *
                        from(select item_clsno, item_clsname
                              from bi_t_item_cls
                              where len(item_clsno) = 2
                                and item_clsno <> '00') as cls
                        union all
                        (select '' as item_clsno, '全部' as item_clsname)
                        order by item_clsno ";
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 加工损耗表
        /// </summary>
        public DataTable GetMachLoss(DateTime begin, DateTime end, int datarow)
        {
            //单据的成品和原料
            string sql = $@"select a.item_no,
                                   b.item_name,
                                   b.unit_no,
                                   a.ph_sheet_no,
                                   a.pro_code,
                                   a.bis_type,
                                   CONVERT(DECIMAL(13,2),isnull(max(a.need_qty), 0)) as need_qty,
                                   CONVERT(DECIMAL(13,2),isnull(sum(a.qty), 0))      as qty
                            from ot_processing as a
                                     inner join  bi_t_item_info as b on a.pro_code = b.item_no
                            where a.ph_sheet_no like '%%'
                              and a.oper_date >= '{begin.ToMinTime()}' and a.oper_date <= '{end.ToMaxTime()}' 
                            group by a.ph_sheet_no, a.pro_code, a.bis_type, b.item_name, b.unit_no,a.item_no
                            order by pro_code";
            // Each row is one item_no within a sheet, pro_code and bis_type, with need_qty as the
            // maximum and qty as the sum, both converted to DECIMAL(13,2). The dates are written
            // into the SQL text as day bounds.
            DataTable dt = Db.ExecuteToTable(sql);
            //处理后返回结果的表
            DataTable res = new DataTable();
            res.Columns.Add("item_no");
            res.Columns.Add("item_name");
            res.Columns.Add("unit_no");
            res.Columns.Add("cc_qty",typeof(decimal));
            res.Columns.Add("ll_qty",typeof(decimal));
            res.Columns.Add("tl_qty",typeof(decimal));
            // cc_lv and sh_lv are decimal columns, so the formatted strings assigned to them below
            // are converted back to decimal when set.
            res.Columns.Add("cc_lv",typeof(decimal));
            res.Columns.Add("sh_lv",typeof(decimal));
            //排重用
            System.Collections.ArrayList arr = new System.Collections.ArrayList();
            //先取所有的成品
            DataRow[] drs_m = dt.Select("bis_type='PE'");
            // Walks the 'PE' rows and builds one output row per distinct pro_code. arr records the
            // codes already done, so later 'PE' rows with the same code are skipped.
            foreach (DataRow dr in drs_m)
            {
                if (!arr.Contains(dr["pro_code"]))
                {
                    var row = res.NewRow();
                    row["item_no"] = dr["pro_code"];
                    row["item_name"] = dr["item_name"];
                    row["unit_no"] = dr["unit_no"];
                    //计算出垛数
                    DataRow[] drs_cc = dt.Select("bis_type='PE' and pro_code='" + dr["pro_code"]?.ToString() + "'");
                    decimal cc_qty = 0;
                    foreach (DataRow item in drs_cc)
                    {
                        // qty can be unboxed as decimal because the SQL converts it to
                        // DECIMAL(13,2) and wraps it in isnull.
                        cc_qty += (decimal)item["qty"];
                    }
                    row["cc_qty"] = cc_qty;
                    //计算出成品的理论用量
                    DataRow[] drs_tl = dt.Select("bis_type='RM' and pro_code='" + dr["pro_code"]?.ToString() + "'");
                    decimal tl_qty = 0;
                    foreach (DataRow item in drs_tl)
                    {
                        tl_qty += (decimal)item["qty"];
                    }
                    row["tl_qty"] = tl_qty;
                    //获取耗材的用量
                    DataRow[] drs_ll = dt.Select("bis_type='OM' and pro_code='" + dr["pro_code"]?.ToString() + "'");
                    decimal ll_qty = 0;
                    foreach (DataRow item in drs_ll)
                    {
                        ll_qty += (decimal)item["qty"];
                    }
                    row["ll_qty"] = ll_qty;
                    // The divisor is the 'OM' total minus the 'RM' total, replaced by 1 when they
                    // are equal so the division cannot be by zero. Example: cc_qty 90, ll_qty 120
                    // and tl_qty 20 give a divisor of 100, so cc_lv is 90 and sh_lv is 10.
                    decimal ll_qty_1 = ll_qty - tl_qty;
                    if ((ll_qty - tl_qty) == 0)
                    {
                        ll_qty_1 = 1;
                    }
                    //计算出耗材的损耗比
                    row["cc_lv"] = (cc_qty / ll_qty_1 * 100).ToString("0.##");
                    //计算出水损比
                    row["sh_lv"] = ((1 - cc_qty / ll_qty_1) * 100).ToString("0.##");
                    res.Rows.Add(row);
                    arr.Add(dr["pro_code"]);
                }
            }
            // datarow caps the returned rows through the Take extension on DataTable.
            return res.Take(datarow);

        }

        /// <summary>
        /// 进货单损耗表
        /// </summary>
        public DataTable GetInOrderLoss(DateTime begin, DateTime end, string supcust_no, string key, string datarow)
        {

            // The dates are written into the command text as ToMinTime and ToMaxTime strings.
            // supcust_no, key and datarow go to the InOrderLoss procedure as parameters in that
            // position order, and @datarow here is a plain string parameter rather than one typed
            // Int.
            return Db.ExecuteToTable($@"execute InOrderLoss '{begin.ToMinTime()}','{end.ToMaxTime()}',
                @supcust_no,@key,@datarow", new IDbDataParameter[]
            {
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@key", key ?? ""),
                new SqlParameter("@datarow", datarow ?? "")
            });

        }

        /// <summary>
        /// 销货单表
        /// </summary>
        public DataTable GetSaleSheet(DateTime start_time, DateTime end_time, string key, string datarow)
        {
            // Lists sheets within the day bounds whose customer number or name contains the key,
            // with a count of distinct items. is_sign_for is 1 when sm_t_salesheet_receive has any
            // row for the sheet. Because the 'C' flag sits in the ON clause, a sheet whose
            // customer is not flagged still appears with a null name if cust_no matches the key.
            // Sorting sign_count DESC puts signed sheets first and unsigned ones, whose count is
            // null, last.
            string sql = $@"SELECT TOP(@datarow)
                       s.sheet_no,
                       b.branch_no,
                       b.branch_name,
                       s.cust_no,
                       c.sup_name,
                       CONVERT(DECIMAL(13, 2), s.total_amount) total_amount,
                       s.approve_flag,
                       s.oper_date,
                       COUNT(DISTINCT d.item_no)               item_num,
                       (case when e.sign_count > 0 then 1 else 0 end) as is_sign_for
                FROM Dbo.sm_t_salesheet s
                         LEFT JOIN Dbo.sm_t_salesheet_detail d ON d.sheet_no = s.sheet_no
                         LEFT JOIN Dbo.bi_t_branch_info b ON b.branch_no = s.branch_no
                         LEFT JOIN Dbo.bi_t_supcust_info c ON c.supcust_no = s.cust_no 
                                                                    AND c.supcust_flag = 'C'
                         LEFT JOIN (select sheet_no, count(*) as sign_count
                                    from sm_t_salesheet_receive
                                    group by sheet_no) e on e.sheet_no = s.sheet_no
                WHERE s.oper_date >= '{start_time.ToMinTime()}' AND s.oper_date <='{end_time.ToMaxTime()}'
                AND (s.cust_no like '%' + @key + '%' OR c.sup_name like '%' + @key + '%')
                GROUP BY s.sheet_no, b.branch_no, b.branch_name, s.cust_no,
                c.sup_name, s.total_amount, s.approve_flag, s.oper_date, s.is_sign_for,e.sign_count
                ORDER BY e.sign_count DESC,s.cust_no";

            // @datarow is typed Int as in the other list methods, and TOP applies after the
            // ordering above.
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" },
                new SqlParameter("@key", key ?? "")
            });
        }


        /// <summary>
        /// 订单损耗表
        /// </summary>
        public DataTable GetOrderLoss(DateTime begin, DateTime end, string datarow)
        {
            // Returns the stored loss columns of co_t_inout_loss_detail for sheets whose main row
            // falls in the day range. There is no ORDER BY, so which @datarow rows TOP keeps is
            // not fixed.
            string sql = $@"select top(@datarow) a.sheet_no,
                                               b.item_subno,
                                               b.item_name,
                                               b.unit_no,
                                               b.ayer_inventory,
                                               b.cg_goods_back,
                                               b.cg_number_packages,
                                               b.cg_tare,
                                               b.cg_suttle,
                                               b.replenishment_quantity,
                                               b.major_acquisition,
                                               b.cust_demand,
                                               b.cg_loss,
                                               b.distribution_differences,
                                               b.day_inventory,
                                               b.primary_loss,
                                               b.other
                        from co_t_inout_loss_main as a
                        inner join co_t_inout_loss_detail as b on a.sheet_no = b.sheet_no
            where a.oper_date >= '{begin.ToMinTime()}' and a.oper_date <= '{end.ToMaxTime()}'";
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@datarow", SqlDbType.Int) { Value = datarow ?? "" }
            });

        }
    }
}
