/*
 * Builds report tables for a salesman's customers and orders, plus a list of unshipped sale lines
 * for one customer. The customer reports first load the salesman's customers, then run one
 * aggregate over all customers, index it by customer number and copy the matching values into a
 * new string-typed DataTable. The order reports return SQL groupings directly, bucketed by the
 * yyyy-mm-dd or yyyy-mm prefix that convert style 120 produces, which sorts as text in date order.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.b2b
{
    public class ReportService
    {
        readonly DBContext Db;

        public ReportService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 基本信息
        /// </summary>
        /// <param name="sale_man"></param>
        /// <returns></returns>
        public DataTable GetCusSum_BySaleMan(string sale_man)
        {
            string sql = @"select * from bi_t_supcust_info where sale_man=@sale_man and supcust_flag='C'";
            DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@sale_man", sale_man ?? "") });
            // Columns are untyped, so values are stored as strings, and amount stays DBNull for
            // customers with no sales in the window.
            DataTable dt2 = new DataTable();
            dt2.Columns.Add("cus_no");
            dt2.Columns.Add("cus_name");
            dt2.Columns.Add("amount");
            foreach (DataRow dr_c in dt.Rows)
            {
                DataRow _dr = dt2.NewRow();
                _dr["cus_no"] = dr_c["supcust_no"].ToString();
                _dr["cus_name"] = dr_c["sup_name"].ToString();
                dt2.Rows.Add(_dr);
            }

            // The cutoff is written into the SQL as text. If today is day D, rows dated D-30 or
            // later count for the whole of that day, because the time part is cut off before the
            // comparison.
            sql = $@"select cust_no, sum(real_amount) as amount
            from sm_t_salesheet
            where 1 = 1
              and convert(varchar(10), oper_date, 120) >= '{DateTime.Now.AddDays(-30):yyyy-MM-dd}'
            group by cust_no";
            DataTable dt_sum = Db.ExecuteToTable(sql);
            Dictionary<string, DataRow> dic_sum = new Dictionary<string, DataRow>();
            foreach (DataRow dr_c in dt_sum.Rows)
            {
                dic_sum.Add(dr_c["cust_no"].ToString(), dr_c);
            }

            foreach (DataRow dr_c in dt2.Rows)
            {
                string cust_no = dr_c["cus_no"].ToString();
                DataRow _dr;
                // Customers are matched in memory, so sales by customers outside the salesman's
                // list are summed but then ignored.
                if (dic_sum.TryGetValue(cust_no, out _dr))
                {
                    dr_c["amount"] = _dr["amount"].ToString();
                }
            }

            return dt2;
        }

        public DataTable GetCusBalance_BySaleMan(string sale_man)
        {
            string sql = @"select * from bi_t_supcust_info where sale_man=@sale_man and supcust_flag='C'";
            DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@sale_man", sale_man ?? "") });

            // new_money is the signed open amount: pay_type times (sheet minus paid minus free).
            // With pay_type 1, sheet 100, paid 30 and free 10 it is 60. The last condition drops
            // rows that are already fully settled.
            sql = @"select sum(a.pay_type * a.sheet_amount - a.pay_type * a.paid_amount - a.pay_type * a.free_money) as new_money,
                   a.supcust_no
            from rp_t_accout_payrec_flow a
                     inner join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where (a.supcust_flag = 'c')
              and b.supcust_flag = 'c'
              and (a.pay_type * a.sheet_amount <> a.pay_type * (a.paid_amount + a.free_money))
            group by a.supcust_no";
            DataTable bal_dt = Db.ExecuteToTable(sql);
            Dictionary<string, DataRow> bal_dic = new Dictionary<string, DataRow>();
            foreach (DataRow dr in bal_dt.Rows)
            {
                bal_dic.Add(dr["supcust_no"].ToString(), dr);
            }

            DataTable dt2 = new DataTable();
            dt2.Columns.Add("cus_no");
            dt2.Columns.Add("cus_name");
            dt2.Columns.Add("bal");
            dt2.Columns.Add("credit_amt");
            foreach (DataRow dr_c in dt.Rows)
            {
                DataRow _dr = dt2.NewRow();
                _dr["cus_no"] = dr_c["supcust_no"].ToString();
                _dr["cus_name"] = dr_c["sup_name"].ToString();
                _dr["credit_amt"] = dr_c["credit_amt"].ToString();
                dt2.Rows.Add(_dr);
            }
            foreach (DataRow _dr in dt2.Rows)
            {
                string cus_no = _dr["cus_no"].ToString();
                DataRow _drb;
                if (bal_dic.TryGetValue(cus_no, out _drb))
                {
                    // The sign is flipped, so the 60 above becomes bal -60; customers with no open
                    // rows keep bal empty.
                    _dr["bal"] = (0 - Conv.ToDecimal(_drb["new_money"].ToString())).ToString();
                }
            }

            return dt2;
        }

        public DataTable GetCurOrderSum_BySaleMan(string sale_man)
        {
            // The cutoff comes from the server clock. The range runs from seven days back through
            // today, so the result has at most eight daily rows, one for each day that has orders.
            string sql = $@"select convert(varchar(10), create_time, 120) order_date,
                   count(ord_id)                          order_sum,
                   sum(enable_amount)                     amt_sum,
                   sum(enable_qty)                        qty_sum
            from tr_order
            where isnull(salesman_id, '') = @sale_man
              and convert(varchar(10), create_time, 120) >= '{DateTime.Now.AddDays(-7):yyyy-MM-dd}'
            group by convert(varchar(10), create_time, 120)";
            // isnull turns a null salesman_id into '', so a null sale_man, which is sent as '',
            // selects the orders that have no salesman.
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@sale_man", sale_man ?? "") });
        }

        public DataTable GetAllOrderSum_BySaleMan(string sale_man)
        {
            // Works like the daily report but buckets by month. The month twelve months back is
            // included, which gives up to thirteen rows.
            string sql = $@"select convert(varchar(7), create_time, 120) order_date,
                   count(ord_id)                         order_sum,
                   sum(enable_amount)                    amt_sum,
                   sum(enable_qty)                       qty_sum
            from tr_order
            where isnull(salesman_id, '') = @sale_man
              and convert(varchar(7), create_time, 120) >= '{DateTime.Now.AddMonths(-12):yyyy-MM}'
            group by convert(varchar(7), create_time, 120)";
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@sale_man", sale_man ?? "") });
        }

        public DataTable GetLastOrderTime_BySaleMan(string sale_man)
        {
            // The left join keeps customers who never ordered. Unlike the order reports,
            // salesman_id is compared without isnull, so a null sale_man matches only customers
            // whose salesman_id is ''.
            string sql = @"select c.cus_no, c.cus_name, c.detail_address, c.mobile, isnull(o.last_time, '') last_time
            from v_customer c
                     left join (select cus_no, max(create_time) last_time from tr_order group by cus_no) o on o.cus_no = c.cus_no
            where c.salesman_id = @sale_man";
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@sale_man", sale_man ?? "") });
        }

        public DataTable get_no_stock(DateTime start_time, DateTime end_time, string supcust_no, string key)
        {
            // Rejects dates before 1970-01-01, a reversed range and a blank customer, each with a
            // RestError exception, before any query is built.
            if (start_time < Convert.ToDateTime("1970-1-1"))
                throw new RenritroException(RestType.RestError, "开始日期有误");
            if (end_time < Convert.ToDateTime("1970-1-1"))
                throw new RenritroException(RestType.RestError, "结束日期有误");
            if (end_time < start_time)
                throw new RenritroException(RestType.RestError, "结束日期必须大于开始日期");
            if (string.IsNullOrWhiteSpace(supcust_no))
                throw new RenritroException(RestType.RestError, "客户不能为空");

            List<IDbDataParameter> pars = new List<IDbDataParameter>();
            pars.Add(new SqlParameter("@supcust_no", supcust_no));

            string sqlKey = "";
            // A non-blank key is wrapped in % signs, so it matches anywhere in the sheet number,
            // item name or item sub number.
            if (!string.IsNullOrWhiteSpace(key))
            {
                sqlKey = @" and (stsd.sheet_no like @key or btii.item_name like @key or btii.item_subno like @key )";
                pars.Add(new SqlParameter("@key", "%" + key + "%"));
            }

            // A line is listed when three things hold: its weighing tasks, summed per detail_uuid
            // through fl_relation_detail, give a need_qty; its sheet's approve_flag is "0" or "1";
            // and its sale_qnty is 0. The need_qty filter makes that left join act as an inner
            // join. Start and end are widened to whole days, and rows come newest sheet first,
            // then lines by flow_id.
            string sql = @"select owtb.need_qty 订货数量, sts.cust_no 客户编码,btsi.sup_name 客户名称, stsd.sheet_no 出库单号,sts.bus_date 业务日期,btii.item_name 商品名称,btii.item_subno 商品货号, btii.item_no 商品编码,btii.unit_no 商品单位,btii.item_size 商品规格,stsd.real_price 含税价格,stsd.other5 明细备注,stsd.inner_desc 内部备注 
                    from sm_t_salesheet_detail stsd
                    left join bi_t_item_info btii on btii.item_no=stsd.item_no
                    left join sm_t_salesheet sts on stsd.sheet_no=sts.sheet_no
                    left join bi_t_supcust_info btsi on (btsi.supcust_flag='C' and btsi.supcust_no = sts.cust_no)
                    left join (
                             SELECT frd.detail_uuid,sum(owtb.need_qty) need_qty 
                             FROM ot_weighing_task_bak owtb
                             left join    fl_relation_detail frd on owtb.uuid=frd.flow_uuid
                             where frd.detail_uuid is not null 
                             group by detail_uuid
                            ) owtb on owtb.detail_uuid=stsd.uuid 
                    where owtb.need_qty is not null and sts.approve_flag in('1','0') and stsd.sale_qnty=0 and sts.bus_date>='" + start_time.ToString("yyyy-MM-dd 00:00:00") + "' and bus_date<='" + end_time.ToString("yyyy-MM-dd 23:59:59") + @"'
                    and sts.cust_no=@supcust_no " + sqlKey + @"
                    order by stsd.sheet_no desc,stsd.flow_id asc ";
            return Db.ExecuteToTable(sql, pars.ToArray());
        }
    }
}
