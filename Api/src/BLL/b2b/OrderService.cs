/*
 * Runs the B2B order workflow over one shared DBContext: it creates orders from the shopping cart
 * or from menu sheets, edits, cancels and deletes them, confirms or clears online payment, starts
 * WeChat payment, records return requests, and reads order, pickup and stock-sheet lists. The
 * writing paths first read source rows and total quantity and amount. They add the configured
 * take_fee when the post-discount amount is below peisong_amt, then insert tr_order_item rows and
 * one tr_order row inside a transaction on Db. When Appsetting.AutoPass is "1", Pass runs inside
 * that same transaction. It numbers a sales sheet, writes the ERP order rows and, for pay types
 * "0" and "2", a customer ledger entry through WriteToPosFlow. Order-success messages are sent
 * after the data is written, and a failed send is only logged.
 */
using Api.BLL.b2b.DAL_N;
using Api.BLL.b2b.Wxpay;
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Holds no state except the injected Db. Public methods that call BeginTran also roll back on
    /// error and call CloseConn in finally. Helpers such as Pass, CreateErpSheet, WriteToPosFlow
    /// and the sheet-number generators open no transaction themselves and run inside whatever
    /// transaction the caller has open.
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// Every query, insert, update and transaction call in this class goes through this one
        /// context, so the helpers share the caller's open transaction.
        /// </summary>
        private readonly DBContext Db;

        public OrderService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles each single quote so the value can be placed between quotes in a SQL
            // literal; for example it's becomes it''s. Null input returns null, which string
            // concatenation, interpolation and string.Format all render as nothing.
            return value?.ToString().Replace("'", "''");
        }


        /// <summary>
        /// 创建订单号
        /// </summary>
        private string createOrdId()
        {
            // Builds a 16-digit id from a two-digit year, a three-digit day of year, a five-digit
            // minute of day and a six-digit random suffix. For example, day 36 at 10:30 (minute
            // 630) with random 42 gives the year digits followed by 036, 00630 and 000042.
            string yy = DateTime.Now.Year.ToString().Substring(2);
            string dayofyear = DateTime.Now.DayOfYear.ToString().PadLeft(3, '0');
            string minofday = Math.Floor(DateTime.Now.TimeOfDay.TotalMinutes).ToString().PadLeft(5, '0');
            // Within the same minute only the random suffix tells two ids apart, and nothing here
            // checks the result against existing orders.
            Random rm = new Random();
            // Next(1, 999999) yields 1 through 999998, so after padding the suffix runs from
            // 000001 to 999998.
            string rmnumber = rm.Next(1, 999999).ToString().PadLeft(6, '0');
            string ord_id = yy + dayofyear + minofday + rmnumber;
            return ord_id;
        }
        

        /// <summary>
        /// b2b 清理微信单号
        /// </summary>
        public void CancelWXPay(string ord_id)
        {
            // Clears an online-payment order by setting build_status to "2"; GetOrderBuildStatus
            // then reports that code. Only pay_type "0" (WeChat in GetPayType) qualifies, and an
            // unknown ord_id raises a RenritroException before anything is written.
            tr_order ord = SelectById(ord_id);
            if (ord == null)
            {
                throw new RenritroException("不存在订单");
            }
            if (ord.pay_type != "0")
            {                                                  
                throw new RenritroException("该订单不属于在线支付");
            }
            ord.build_status = "2";
            // Only build_status is written back, keyed on ord_id, so the rest of the loaded row
            // stays as stored.
            Db.Update(ord, "ord_id", "build_status");
        }

        /// <summary>
        /// b2b 确认支付
        /// </summary>
        public void CommitWXPay(string ord_id)
        {
            // Confirms payment of an online order. It checks that the order exists, is pay_type
            // "0" and is not yet paid, sets build_status to "1", posts enable_amount to the
            // customer ledger and then tries to push an order-success message.
            tr_order ord = SelectById(ord_id);
            if (ord == null)
            {
                throw new RenritroException("不存在订单");
            }
            if (ord.pay_type != "0")
            {
                throw new RenritroException("该订单不属于在线支付");
            }
            // Refusing a second confirmation keeps WriteToPosFlow from posting the same order to
            // the ledger twice.
            if (ord.build_status == "1")
            {
                throw new RenritroException("该订单已确认支付");
            }
            

            // The paid flag is set with a plain UPDATE on ord_id instead of Db.Update, so the
            // in-memory ord still holds the old build_status.
            string sql = "update tr_order set build_status='1' where ord_id='" + SqlText(ord_id) + "' ";
            Db.ExecuteScalar(sql);

            // enable_amount is the goods total written by the create paths, so any take_fee is not
            // part of this ledger posting.
            WriteToPosFlow(ord.cus_no, ord_id, ord.enable_amount);

            // Payment and ledger writes are already done at this point, so any failure while
            // building or sending the message is caught and logged and never undoes the
            // confirmation.
            try
            {
                #region 发送消息推送
                merchantDAL mdal = new merchantDAL(Db);
                Model.b2b.merchant mch = mdal.SelectById(ord.mc_id);
                // Lines are read in row_index order with goods name and unit joined in; a goods
                // row that is missing leaves those columns null.
                sql = @"select a.*, b.goods_no, b.goods_name, b.unit_no
                from tr_order_item a
                         left join goods b on a.goods_id = b.goods_id
                where a.ord_id = '" + SqlText(ord_id)+@"'
                order by a.row_index";
                DataTable linesDt = Db.ExecuteToTable(sql);
                string orderItems = "";
                //订单商品
                foreach (DataRow dr in linesDt.Rows)
                {
                    // Entries are concatenated with no separator between items. Each is name,
                    // space, quantity and unit, for example "Rice 2bag" followed directly by the
                    // next name.
                    orderItems += dr["goods_name"].ToString() + " " + dr["qty"].ToString() + dr["unit_no"].ToString();
                }
                message_parsDAL pdal = new message_parsDAL(Db);
                int temp_id = 105;//订单成功
                // Template 105 is looked up for this order's merchant; when the merchant has no
                // such row, no message is built or sent.
                Model.b2b.message_pars mpars = pdal.SelectById(ord.mc_id, temp_id);
                if (mpars != null)
                {
                    message_sale_demo md = new message_sale_demo();
                    string url = Appsetting.Send_url + "/order_detail.html?order_id=" + ord.ord_id;
                    // The cost shown is enable_amount with 元 appended, so it leaves out any
                    // delivery fee, unlike the cost text built in Create.
                    string cost = ord.enable_amount.ToString() + "元";
                    string remark = "欢迎你下次购买";
                    string json_str = md.get_order_success_demo(ord.openid, mpars.template_id.ToString(), url,
                        mpars.title, remark, mch.mc_name, ord.create_time.ToString(),
                        orderItems, cost);
                    MessageService ms = new MessageService();
                    ms.Create(json_str);
                }                 
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("OrderService ->CommitWXPay()", "支付成功发送消息推送", ex.ToString());
            }
        }
        /// <summary>
        /// 获取账户余额 B2B 本地分销
        /// </summary>
        /// <param name="cus_no"></param>
        /// <returns></returns>
        private decimal GetBalance(string cus_no)
        {
            // Returns the customer's ledger position, negated. Each open row contributes pay_type
            // × (sheet_amount − paid_amount − free_money); a row with pay_type 1, sheet 500, paid
            // 200 and free 0 adds 300, so the method returns −300. The where clause leaves out
            // rows that are fully settled.
            decimal balance = 0;
            /*  appinfo_server总账余额 = 累计应付 - 累计已付 - 累计免付
            累计应付 = isnull(sum(a.pay_type * a.sheet_amount),0)
            累计已付 = isnull(sum(a.pay_type * a.paid_amount),0)
            累计免付 = isnull(sum(a.pay_type * a.free_money),0)
        */
            string sql = @"select isnull(sum(a.pay_type * a.sheet_amount - a.pay_type * a.paid_amount - a.pay_type * a.free_money), 0) as sum_money
            from rp_t_accout_payrec_flow a
                     inner join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where (a.supcust_flag = 'c')
              and b.supcust_flag = 'c'
              and a.supcust_no = '" + SqlText(cus_no) + @"'
              and (a.pay_type * a.sheet_amount <> a.pay_type * (a.paid_amount + a.free_money))";
            // A null result or text that cannot be parsed leaves tmpMoney at 0, which returns 0.
            Decimal.TryParse(Db.ExecuteScalar(sql)?.ToString(), out decimal tmpMoney);
            if (tmpMoney != 0)
            {
                balance = tmpMoney;
            }
            // Negating turns money owed into a negative number, so a caller can add the credit
            // limit: owing 300 against credit_amt 1000 leaves 700 available.
            return -balance;
        }

        private bool check_balance(string sheet_nos, string supcust_no)
        {
            string sql = @"select isnull(credit_amt,0) credit_amt 
            from bi_t_supcust_info
            where supcust_flag='C' and supcust_no='" + SqlText(supcust_no)+"'";
            Decimal.TryParse(Db.ExecuteScalar(sql)?.ToString(), out decimal credit_amt);
            decimal balance = GetBalance(supcust_no);
            return true;
        }
        /// <summary>
        /// Decides whether the lines, plus take_fee when their value is below peisong_amt, fit
        /// within credit_amt plus GetBalance. For example, credit 1000 and owing 300 give 700;
        /// lines worth 80 under a peisong_amt of 100 add a take_fee of 10, and 90 &lt;= 700 passes.
        /// A combined total of zero or less fails before the lines are priced.
        /// </summary>
        private bool check_balance( List<tr_order_item> lines, string supcust_no)
        {
            string sql = @"select isnull(credit_amt,0) credit_amt 
            from bi_t_supcust_info 
            where supcust_flag='C' and supcust_no='" + SqlText(supcust_no) + "'";
            // A customer with no matching row returns null, so credit_amt stays 0 and only the
            // ledger balance counts.
            Decimal.TryParse(Db.ExecuteScalar(sql)?.ToString(), out decimal credit_amt);
            decimal balance = GetBalance(supcust_no);
            decimal total = balance + credit_amt;

            if (total > 0)
            {
                decimal amt = 0;
                foreach (tr_order_item item in lines)
                {
                    // Uses price × qty as supplied by the caller; the value is not re-read from
                    // the goods table.
                    amt += item.qty * item.price;
                }
                merchant_config mdal = new merchant_config(Db);
                decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                decimal take_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));//外卖配送费
                decimal fee = 0;
                // The fee applies only when the goods value is strictly below peisong_amt; a value
                // exactly equal to it carries no fee.
                if (amt < peisong_amt)
                {
                    fee = take_fee;
                }
                return amt + fee <= total;
            }
            else
                return false;
        }

        /// <summary>
        /// 通过菜单创建订单
        /// </summary>
        /// <param name="sheet_nos">菜单单号集</param>
        /// <param name="ads_id">地址id</param>
        /// <param name="pay_type">支付类型</param>
        /// <param name="cus_remark">单据备注</param>
        /// <param name="oper_id">操作员号</param>
        public void CreateByMenu(string sheet_nos, int ads_id, string pay_type, string cus_remark, string oper_id, string wx_open_id, int merId)
        {
            // All orders for all sheets are written in one transaction. Any exception rolls back
            // every order built so far and is rethrown, and the connection is closed whether the
            // method succeeds or fails.
            try
            {
                Db.BeginTran();
                // An empty sheet list is rejected after BeginTran, so the catch still rolls back
                // and the finally still closes the connection.
                if (sheet_nos.Length == 0)
                {
                    throw new Exception("无菜单");
                }
                if(!check_balance(sheet_nos, oper_id))
                    throw new Exception("信用余额不足");
                // One tr_order instance is reused for every sheet. Each pass reassigns the totals,
                // ids, dates and flags before the insert; the contact fields are only reassigned
                // when an address or customer record is found.
                tr_order ord = new tr_order { card_pay = 0, flow_no = "" };//门店付款及单号移除
                // Each comma-separated sheet number becomes its own order with its own createOrdId
                // id and its own sys_menu_to_order link row.
                string[] arr = sheet_nos.Split(',');
                foreach (string sheet_no in arr)
                {
                    //创建新订单
                    string ord_id = createOrdId();
                    //获取菜单
                    string sql = @"select convert(varchar(10), m.use_date1, 120) use_date, c.item_no, sum(c.qty) qty, max(c.price) price
                    from co_t_menu_order_detail a
                             inner join co_t_menu_order_main m on m.sheet_no = a.sheet_no
                             inner join bi_t_formula_main b on a.formula_no = b.formula_no
                             inner join bi_t_formula_detail c on c.formula_no = b.formula_no
                    where a.sheet_no = '" + SqlText(sheet_no) + @"'
                    group by convert(varchar(10), m.use_date1, 120), c.item_no";
                    // The query merges every formula detail of the sheet by use date and item,
                    // summing qty and taking the highest price. For example, an item appearing as
                    // qty 2 at 5 and qty 3 at 6 becomes one line of qty 5 at 6.
                    DataTable dt = Db.ExecuteToTable(sql);

                    //保存菜单关系
                    sql = @"insert into sys_menu_to_order(ord_id,sheet_no,cus_no,create_time) 
                    values('" + ord_id + "','" + SqlText(sheet_no)+"','" + SqlText(oper_id) + "',getdate()) ";
                    // The link between sheet and order is stored with the customer as cus_no
                    // before any line is inserted.
                    Db.ExecuteScalar(sql);
                    // Line numbering and totals restart for every sheet, so each order's rows are
                    // numbered from 1.
                    int row_index = 0;
                    Decimal total_qty = 0;
                    Decimal total_amt = 0;
                    string use_date = "";
                    foreach (DataRow dr in dt.Rows)
                    {
                        // use_date is overwritten on every row, so when a sheet spans several
                        // dates the last row's date becomes the order's reach_time.
                        use_date = dr["use_date"].ToString();
                        ///保存明细数据
                        row_index++;
                        Decimal new_price = Conv.ToDecimal(dr["price"]);
                        Decimal new_qty = Conv.ToDecimal(dr["qty"]);
                        // The amount is recomputed here as qty × price of the grouped row, so it
                        // uses the highest price for the whole merged quantity.
                        Decimal new_amount = new_qty * new_price;//组合商品本身金额

                        // Numbers are formatted into quoted literals by the current culture's
                        // ToString and left to the database to convert into the column types.
                        string sql1 = string.Format(@"insert into tr_order_item (ord_id,row_index,goods_id,qty,price,amount,enable) 
                        values('{0}','{1}','{2}','{3}','{4}','{5}','1') ", ord_id, row_index, SqlText(dr["item_no"]), new_qty, new_price, new_amount);
                        Db.ExecuteScalar(sql1);

                        total_qty += new_qty;
                        total_amt += new_amount;
                    }

                    //处理地址
                    Decimal take_fee = 0;//外卖配送费
                    Decimal discount_amt = 0;
                    ord.qty = total_qty;
                    ord.amount = total_amt;
                    ord.enable_qty = total_qty;
                    ord.enable_amount = total_amt;
                    
                    // A positive ads_id takes the contact data from the saved address. Otherwise
                    // the customer's master record supplies address, phone and contact name, and
                    // company is set to empty.
                    if (ads_id > 0)
                    {
                        AddressService adsdal = new AddressService(Db);
                        tr_address adsmodel = adsdal.SelectById(ads_id);
                        ord.address = adsmodel.address;
                        ord.company = adsmodel.company;
                        ord.mobile = adsmodel.mobile;
                        ord.sname = adsmodel.sname;
                    }
                    else
                    {
                        sql = @"select supcust_no,sup_man,sup_addr,sup_tel 
                        from bi_t_supcust_info 
                        where supcust_no='" + SqlText(oper_id) + "' and supcust_flag='C' ";
                        DataTable dt1 = Db.ExecuteToTable(sql);
                        // When no customer record exists, the contact fields keep whatever the
                        // tr_order object already held.
                        if (dt1.Rows.Count > 0)
                        {
                            ord.address = ValueHelper.FirstOrDefault(dt1, "sup_addr");
                            ord.company = ""; //企业名称
                            ord.mobile = ValueHelper.FirstOrDefault(dt1, "sup_tel");
                            ord.sname = ValueHelper.FirstOrDefault(dt1, "sup_man");
                        }
                    }
                    ord.openid = wx_open_id;
                    ord.create_time = DateTime.Now;
                    ord.ord_id = ord_id;
                    ord.pay_type = pay_type;     //支付类型
                    ord.status = "0";            //审核标识
                    // Menu orders are inserted already marked paid (build_status "1") and awaiting
                    // review (status "0"), which is what UpdateByMenu and DelOrder require.
                    ord.build_status = "1";      //支付标识
                    ord.mc_id = merId;
                    ord.distribution_type = "0";//配送方式
                    ord.discount_amt = discount_amt;         //优惠
                    ord.cus_no = oper_id;
                    ord.salesman_id = "";
                    merchant_config mdal = new merchant_config(Db);
                    decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                    decimal wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));//外卖配送费
                    // distribution_type was just set to "0", so this branch is always taken for
                    // menu orders.
                    if (ord.distribution_type != "1")//外卖才计算
                    {

                        // For example, enable_amount 80 with no discount against a peisong_amt of
                        // 100 gives 80 < 100, so take_fee becomes the configured fee.
                        if (ord.enable_amount - ord.discount_amt < peisong_amt)
                        {
                            take_fee = wm_fee;
                        }
                    }
                    decimal wm_fee_bag = 0;
                    decimal refund_amt = 0;
                    decimal pay_weixin = 0;
                    #region 插入订单
                    // open_type is written as "1", the value GetMenuOrderList filters on; msg_hand
                    // and send_status start at "0". Both cus_id and cus_no receive oper_id, and
                    // reach_time receives the last use_date.
                    sql = string.Format(@"insert into tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, company, sname,
                      mobile, address, openid, msg_hand, send_status,
                      pay_type, build_status, cus_id, card_pay, flow_no, distribution_type, open_type, discount_amt,
                      take_fee, cus_remark, wm_fee_bag, refund_amt, pay_weixin, reach_time, cus_no, salesman_id)
                    values ('{0}', '{1}', '{2}', '{3}', '{4}',
                            '{5}',
                            '{6}', '{7:yyyy/MM/dd HH:mm:ss}', '{8}',
                            '{9}', '{10}',
                            '{11}', '{12}', '0', '0', '{13}',
                            '{14}', '{15}', '{16}', '{17}',
                            '{18}',
                            '1', '{19}', '{20}',
                            '{21}', '{22}', '{23}', '{24}', '{25}', '{26}',
                            '{27}')",
                             ord.ord_id, ord.status, ord.mc_id, ord.qty, ord.amount, ord.enable_qty, ord.enable_amount, ord.create_time, SqlText(ord.company), SqlText(ord.sname), SqlText(ord.mobile),
                             SqlText(ord.address), SqlText(ord.openid), SqlText(ord.pay_type), ord.build_status, SqlText(oper_id), ord.card_pay, ord.flow_no,
                             ord.distribution_type, discount_amt,
                             take_fee, SqlText(cus_remark), wm_fee_bag, refund_amt, pay_weixin, SqlText(use_date),
                              SqlText(ord.cus_no), SqlText(ord.salesman_id));
                    // Inserts each order as soon as its sheet is processed; the commit below makes
                    // all of them visible together.
                    Db.ExecuteScalar(sql);
                    #endregion
                }
                Db.CommitTran();
            }
            catch (Exception e)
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
        /// Replaces a menu order's lines and totals while the order is paid but not yet reviewed.
        /// It checks credit for the new lines, deletes every existing line, reinserts the given
        /// ones numbered from 1 and recomputes the header, all in one transaction.
        /// </summary>
        public void UpdateByMenu(string ord_id, string supcust_no,DateTime use_date1,
            string sname,string mobile,
            List<tr_order_item> lines, string oper_id)
        {
            try
            { 
                Db.BeginTran();
                // Credit is checked against the new lines only, before the old lines are removed,
                // and against the customer given as oper_id.
                if (!check_balance(lines, oper_id))
                    throw new Exception("信用余额不足");
                //检查订单状态
                string sql = "select status,build_status from tr_order where ord_id='" + SqlText(ord_id) + "' ";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!dt.Any())
                {
                    throw new Exception("订单不存在");
                }
                // Both checks read the first returned row: the order must be paid (build_status
                // "1") and still unreviewed (status "0"); otherwise nothing is changed.
                if (ValueHelper.FirstOrDefault(dt, "build_status") != "1")
                {
                    throw new Exception("订单未支付");
                }
                if (ValueHelper.FirstOrDefault(dt, "status") != "0")
                {
                    throw new Exception("订单已审核");
                }

                // This delete uses a parameter, and a null ord_id is sent as an empty string.
                Db.ExecuteScalar("delete from tr_order_item where ord_id = @ord_id", new IDbDataParameter[] { new SqlParameter("@ord_id", ord_id ?? "") });
                //添加
                int row_index = 0;
                Decimal total_qty = 0;
                Decimal total_amt = 0;
                // use_date1 is stored as yyyy-MM-dd text in reach_time.
                string use_date = use_date1.ToString("yyyy-MM-dd");
                foreach (tr_order_item row in lines)
                {
                    ///保存明细数据
                    row_index++;
                    // Price and quantity come straight from the caller's lines; nothing is read
                    // from the goods table.
                    Decimal new_price = row.price;
                    Decimal new_qty = row.qty;
                    Decimal new_amount = new_qty * new_price;//组合商品本身金额

                    string sql2 = string.Format(@"insert into tr_order_item (ord_id,row_index,goods_id,qty,price,amount,enable) 
                    values('{0}','{1}','{2}','{3}','{4}','{5}','1') ", SqlText(ord_id), row_index, SqlText(row.goods_id), new_qty, new_price, new_amount);
                    Db.ExecuteScalar(sql2);

                    total_qty += new_qty;
                    total_amt += new_amount;
                }

                Decimal wm_fee = 0;//外卖配送费

                merchant_config mdal = new merchant_config(Db);
                decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));//外卖配送费
                decimal take_fee = 0;
                // Unlike the create paths, distribution_type and discount are not considered here:
                // the fee applies whenever the new goods total is below peisong_amt.
                if (total_amt < peisong_amt)
                {
                    take_fee = wm_fee;
                }
                #region 插入订单
                // amount and enable_amount are both reset to the new total, qty and enable_qty to
                // the new quantity; discount_amt and the other columns stay as stored.
                sql = string.Format(@"update tr_order
                set amount='{0}',
                    qty='{1}',
                    enable_qty='{2}',
                    enable_amount='{3}',
                    sname='{4}',
                    mobile='{5}',
                    reach_time='{6}',
                    take_fee='{7}'
                where ord_id = '{8}' ",
                         total_amt, total_qty, total_qty, total_amt,
                         SqlText(sname), SqlText(mobile), use_date, take_fee,SqlText(ord_id)
                         );
                Db.ExecuteScalar(sql);
                #endregion
                Db.CommitTran();
            }
            catch (Exception e)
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
        /// Marks an order deleted by setting status to "2", which GetMenuOrderList then excludes.
        /// This is only allowed while status is "0"; the line rows are left in place.
        /// </summary>
        public void DelOrder(string ord_id) {
            try
            {
                Db.BeginTran();
                //检查订单状态
                string sql = "select status,build_status from tr_order where ord_id='" + SqlText(ord_id) + "' ";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!dt.Any())
                {
                    throw new Exception("订单不存在");
                }
                if (ValueHelper.FirstOrDefault(dt, "status") != "0")
                {
                    throw new Exception("订单已审核");
                }
                sql = "update tr_order set status='2' where ord_id='"+SqlText(ord_id)+"'";
                Db.ExecuteScalar(sql);
                Db.CommitTran();
            }
            catch (Exception e)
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
        /// 获取菜单单
        /// </summary>
        /// <param name="date1"></param>
        /// <param name="date2"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetMenuOrderList(string date1, string date2, string oper_id)
        {
            // Lists the customer's paid menu orders (open_type "1", status other than "2") created
            // between date1 and date2 inclusive, newest first. Dates are compared as yyyy-MM-dd
            // text, so both bounds must use that format to compare correctly. When the order has
            // no contact name, the customer's sup_name is shown.
            string sql = @"select a.ord_id
                 , a.cus_no
                 , (case when isnull(a.sname, '') = '' then b.sup_name else a.sname end) as sname
                 , a.address
                 , a.mobile
                 , a.create_time
                 , a.enable_amount
                 , a.reach_time
                 , a.pay_type
                 , a.send_status
                 , a.status
                 , a.build_status
            from tr_order a
                     left join bi_t_supcust_info b on a.cus_no = b.supcust_no and b.supcust_flag = 'C'
            where a.cus_no = '" + SqlText(oper_id) + @"'
              and a.build_status = '1'
              and a.status <> '2'
              and a.open_type = '1'
              and convert(varchar(10), a.create_time, 120) >= '"+SqlText(date1)+@"'
              and convert(varchar(10), a.create_time, 120) <= '" + SqlText(date2) + @"'
            order by a.create_time desc ";
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 创建订单
        /// </summary>
        public void Create(string goods_ids, int ads_id, string pay_type,
            string distribution_type, out string ord_id, string reach_time, string cus_remark,
            string cus_no, string salesman_id,
            string oper_id, string wx_open_id, int merId, string supcust_no, string platform)
        {
            //创建新订单
            ord_id = createOrdId();
            // Creates an order from the cart. All reads and calculations happen first; then one
            // transaction inserts the lines, deletes the used cart rows and inserts the header,
            // and may auto-pass it. ord_id is assigned before the try, so callers and both error
            // logs see it even when creation fails.
            try
            {
                tr_order ord = new tr_order { card_pay = 0, flow_no = "" };//门店付款及单号移除
                string sendMsgStr = "";
                Decimal take_fee = 0;//外卖配送费
                Decimal discount_amt = 0;
                Decimal wm_fee_bag = 0;
                Decimal refund_amt = 0;
                Decimal pay_weixin = 0;
                // goods_ids such as 12,15 becomes '12','15' for the IN list; quotes are doubled
                // first so each id stays within its own literal.
                string loc = "'" + SqlText(goods_ids).Replace(",", "','") + "'";
                // Picks only cart rows of this user (oper_id as open_id) whose trans_no is 1 or
                // null, in cart order. No matching row aborts with "请先选择商品".
                string sql = @"select a.* from tr_shopcart a where a.open_id = '" + SqlText(oper_id) + "' and a.goods_id in (" + loc + ") and isnull(trans_no,1)=1 order by a.row_index";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!dt.Any())
                    throw new RenritroException("请先选择商品");
                int row_index = 0;
                int num = 0;
                decimal all_qty = 0;

                Decimal total_qty = 0;
                Decimal total_amt = 0;
                string sql1 = "";
                string shopcart_ids = "";
                foreach (DataRow dr in dt.Rows)
                {
                    // Cart ids are collected with a trailing comma, which is trimmed before the
                    // delete.
                    shopcart_ids += dr["shopcart_id"].ToString() + ",";
                    ///保存明细数据
                    row_index++;
                    Decimal new_price = Conv.ToDecimal(dr["price"]);
                    Decimal new_qty = Conv.ToDecimal(dr["qty"]);

                    Decimal new_amount = new_qty * new_price;//组合商品本身金额


                    // Each line appends its own insert ending in a semicolon and line break, so
                    // all lines go to the server in one ExecuteScalar call inside the transaction.
                    sql1 += "insert into tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable, remark ) ";
                    sql1 += "values('" + ord_id + "', '" + row_index.ToString() + "', '" + SqlText(dr["goods_id"]) + "', " + new_qty.ToString() + ", " +
                        new_price.ToString() + ", " + new_amount.ToString() + ", '1', '" + SqlText(dr["remark"]) + "');\r\n ";
                    num++;
                    all_qty += new_qty;

                    total_qty += new_qty;
                    total_amt += new_amount;
                }

                // Looks up the customer's displayed branch with a parameter; no row gives null and
                // the branch falls back to "0001".
                string cmBranch = Db.ExecuteScalar("select branch_no from bi_t_supcust_branch_rela where supcust_flag = 'C' and display_flag = '1' and supcust_no = @supcust_no",
                    new IDbDataParameter[] { new SqlParameter("@supcust_no", supcust_no ?? "") })?.ToString() ?? "0001";

                // For example, 3 lines totalling 7.5 units give 订单品项数:3,商品合计数量:7.50, because
                // all_qty uses two decimals.
                sendMsgStr = $"订单品项数:{num},商品合计数量:{all_qty:F2}";

                ord.qty = total_qty;
                ord.amount = total_amt;
                ord.enable_qty = total_qty;
                ord.enable_amount = total_amt;

                AddressService adsdal = new AddressService(Db);
                // Contact fields come from the chosen saved address and are read straight from the
                // returned object.
                tr_address adsmodel = adsdal.SelectById(ads_id);
                ord.address = adsmodel.address;
                ord.company = adsmodel.company;
                ord.mobile = adsmodel.mobile;
                ord.openid = wx_open_id;
                ord.sname = adsmodel.sname;
                ord.create_time = DateTime.Now;
                ord.ord_id = ord_id;
                ord.pay_type = pay_type;     //支付类型
                ord.status = "0";            //审核标识
                // Cart orders created here are stored as paid (build_status "1") with the caller's
                // pay_type, unlike CreateWXPay and CreateWXQRCodePay, which store "0".
                ord.build_status = "1";      //支付标识
                ord.mc_id = merId;
                ord.distribution_type = distribution_type;//配送方式
                ord.discount_amt = discount_amt;         //优惠
                ord.cus_no = cus_no;
                ord.salesman_id = salesman_id;
                ord.reach_time = reach_time;
                ord.cus_remark = cus_remark;

                // distribution_type "1" is the pickup case, for which Pass issues a pickup code
                // and no fee is charged; every other value is checked against peisong_amt.
                if (ord.distribution_type != "1")//外卖才计算
                {
                    merchant_config mdal = new merchant_config(Db);
                    decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                    // For example, goods 80, discount 0 and peisong_amt 100 give 80 < 100, so
                    // take_fee is read and applied; at 100 or more, take_fee stays 0.
                    if (ord.enable_amount - ord.discount_amt < peisong_amt)
                    {
                        decimal wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));
                        take_fee = wm_fee;
                    }
                }
                try
                {
                    // The transaction starts only here, so the cart, branch, address and settings
                    // reads above run outside it.
                    Db.BeginTran();

                    Db.ExecuteScalar(sql1);
                    if (shopcart_ids.Length > 0)
                        shopcart_ids = shopcart_ids.Substring(0, shopcart_ids.Length - 1);
                    // Cart ids 7,9 become '7','9' for the delete, so only the rows turned into
                    // this order leave the cart.
                    string tmp_shopcart_ids = "'" + shopcart_ids.Replace(",", "','") + "'";

                    #region 清除购物车
                    string sql_del = "delete from tr_shopcart where shopcart_id in(" + tmp_shopcart_ids + ")  ";
                    Db.ExecuteScalar(sql_del);
                    #endregion

                    #region 插入订单
                    // open_type is "0" for cart orders and the numeric columns are written without
                    // quotes. pay_weixin is 0 and branch_no receives the resolved branch.
                    string sql2 = string.Format(@"insert into tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, company, sname,
                      mobile, address, openid, msg_hand, send_status, pay_type, build_status, cus_id, card_pay, flow_no, distribution_type, open_type,
                      discount_amt, take_fee, cus_remark, wm_fee_bag, refund_amt, pay_weixin, reach_time, cus_no, salesman_id,branch_no)
                      values ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6},
                        '{7:yyyy/MM/dd HH:mm:ss}', '{8}', '{9}', '{10}',
                        '{11}', '{12}', '0', '0', '{13}',
                        '{14}', '{15}', '{16}', '{17}',
                        '{18}', '0', {19}, '{20}', '{21}', '{22}',
                        '{23}', '{24}', '{25}', '{26}', '{27}','{28}')",
                     ord.ord_id, ord.status, ord.mc_id, ord.qty, ord.amount, ord.enable_qty, ord.enable_amount, ord.create_time, SqlText(ord.company), SqlText(ord.sname), SqlText(ord.mobile),
                     SqlText(ord.address), SqlText(ord.openid), SqlText(ord.pay_type), ord.build_status, SqlText(cus_no), ord.card_pay, ord.flow_no, SqlText(ord.distribution_type),
                     discount_amt, take_fee, SqlText(cus_remark), wm_fee_bag, refund_amt, pay_weixin, SqlText(reach_time),
                      SqlText(ord.cus_no), SqlText(ord.salesman_id), SqlText(cmBranch));

                    Db.ExecuteScalar(sql2);
                    #endregion

                    #region 自动审核通过
                    // Auto-pass runs inside the same transaction, so a failure while numbering the
                    // sheet, writing ERP rows, posting the ledger or sending the acceptance
                    // message rolls back the order as well.
                    if (Appsetting.AutoPass == "1")
                    {
                        Pass(ord, oper_id, cmBranch, platform);
                    }
                    #endregion

                    Db.CommitTran();
                }
                catch (Exception e)
                {
                    // Logged under the "(1)" tag here; the outer catch logs the same failure again
                    // under "(0)" before passing it up.
                    LogHelper.WriteLog("OrderService->Create(1)", e.ToString(), ord_id, oper_id);
                    Db.RollBackTran();
                    throw e;
                }

                #region 发送消息推送
                // The order has committed: a failed message is logged, not reported as a failed order.
                try
                {
                    // A message goes out only for the WX platform and only when the order's openid
                    // is longer than 20 characters; failures are logged under their own tag and do
                    // not reach the caller.
                    if (platform == "WX")
                    {
                        if (ord.openid != null && ord.openid.Length > 20)
                        {
                            merchantDAL mdal = new merchantDAL(Db);
                            Model.b2b.merchant mch = mdal.SelectById(merId);
                            message_parsDAL pdal = new message_parsDAL(Db);
                            int temp_id = 105;//订单成功
                            Model.b2b.message_pars mpars = pdal.SelectById(merId, temp_id);
                            if (mpars != null)
                            {
                                message_sale_demo md = new message_sale_demo();
                                string url = Appsetting.Send_url + "/order_detail.html?order_id=" + ord.ord_id;
                                // The cost shown is goods plus delivery fee plus bag fee minus
                                // discount; for example 80 + 10 + 0 − 0 gives 90元.
                                string cost = (ord.amount + take_fee + wm_fee_bag - discount_amt).ToString() + "元";
                                string remark = "欢迎你下次购买";
                                string json_str = md.get_order_success_demo(ord.openid, mpars.template_id.ToString(), url,
                                    mpars.title, remark, mch.mc_name, ord.create_time.ToString(),
                                    sendMsgStr, cost);
                                MessageService ms = new MessageService();
                                ms.Create(json_str);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("OrderService->Create()", "下单成功发送消息推送", ex.ToString());
                }
                #endregion

            }
            catch (Exception e)
            {
                LogHelper.WriteLog("OrderService->Create(0)", e.ToString(), ord_id, oper_id);
                throw e;
            }
        }
        /// <summary>
        /// 创建退款订单
        /// </summary>
        public void refund_order(string origin_sheet_no,string cus_no, string cus_remark, string img_urls, List<tr_order_item> items
            , string oper_id, string wx_open_id, int merId)
        {
            //创建新订单
            string ord_id = createOrdId();
            // Records a return request as a new order flagged is_refund "1" that points at
            // origin_sheet_no. The duplicate check, all line inserts and the header insert run in
            // one transaction, and any failure is logged, rolled back and rethrown.
            try
            {
                Db.BeginTran();
                // Any existing order with the same origin_sheet_no blocks a new request, so each
                // original sheet can have only one return order.
                string sql = " select ord_id from tr_order where origin_sheet_no='" + SqlText(origin_sheet_no) +"' ";
                DataTable dt = Db.ExecuteToTable(sql);
                if (dt.Rows.Count > 0)
                    throw new RenritroException(RestType.RestError, "此单已申请退货，请耐心等待商家处理");

                    tr_order ord = new tr_order
                {
                    card_pay = 0,
                    flow_no = "",
                   is_refund="1",
                    img_urls=img_urls,
                    origin_sheet_no= origin_sheet_no
                };//门店付款及单号移除
                Decimal wm_fee_bag = 0;
                Decimal refund_amt = 0;
                Decimal pay_weixin = 0;
                Decimal take_fee = 0;//外卖配送费
                Decimal discount_amt = 0;
                

                int num = 0;

                Decimal total_qty = 0;
                Decimal total_amt = 0;
                string sql1 = "";
                // Lines are numbered index + 1 and keep the caller's remark and SO_detail_uuid;
                // all inserts are collected into one batch.
                for (int index = 0; index < items.Count; index++)
                {
                    ///保存明细数据
                    decimal new_price = items[index].price;
                    decimal new_qty = items[index].qty;
                    decimal new_amount = new_qty * new_price;//组合商品本身金额

                    sql1+= string.Format(@"insert into tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable, remark,SO_detail_uuid )
                        values ('{0}', '{1}', '{2}', {3}, {4}, {5}, '1', '{6}','{7}'); ", 
                        ord_id, index+1, SqlText(items[index].goods_id), new_qty, new_price, new_amount, 
                        SqlText(items[index].remark),SqlText(items[index].SO_detail_uuid));
                    num++;

                    total_qty += new_qty;
                    total_amt += new_amount;
                }
                Db.ExecuteScalar(sql1);
                               
                ord.qty = total_qty;
                ord.amount = total_amt;
                ord.enable_qty = total_qty;
                ord.enable_amount = total_amt;

                ord.address ="";
                ord.company ="";
                ord.mobile ="";
                ord.openid = wx_open_id;
                ord.sname = "";
                ord.create_time = DateTime.Now;
                ord.ord_id = ord_id;
                // Return orders are always stored with pay_type "1" (credit in GetPayType), marked
                // paid, awaiting review, and with blank contact fields.
                ord.pay_type = "1";     //支付类型
                ord.status = "0";            //审核标识
                ord.build_status = "1";      //支付标识
                ord.mc_id = merId;
                ord.distribution_type = "0";//配送方式
                ord.discount_amt = discount_amt;         //优惠
                ord.cus_no = cus_no;
                ord.salesman_id = "";
                // distribution_type is fixed to "0", so a return whose value is below peisong_amt
                // also carries take_fee.
                if (ord.distribution_type != "1")//外卖才计算
                {
                    merchant_config mdal = new merchant_config(Db);
                    decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                    if (ord.enable_amount - ord.discount_amt < peisong_amt)
                    {
                        decimal wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));
                        take_fee = wm_fee;
                    }
                }

                // The branch is looked up by cus_no, with "0001" when no displayed branch row
                // exists.
                sql = "select branch_no from bi_t_supcust_branch_rela where supcust_flag = 'C' and display_flag = '1' and supcust_no = '" + SqlText(cus_no) + "'";
                string branch_no = Db.ExecuteScalar(sql)?.ToString() ?? "0001";

                #region 插入订单
                // reach_time is written as an empty literal, and is_refund, origin_sheet_no and
                // img_urls close the column list.
                string sql2 = string.Format(@"insert into tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount
, create_time, company, sname,
mobile, address, openid, msg_hand, send_status,
pay_type, build_status, cus_id, card_pay, flow_no
, distribution_type, open_type, discount_amt,
take_fee, cus_remark, wm_fee_bag, refund_amt
, pay_weixin, reach_time, cus_no, salesman_id,branch_no
,is_refund,origin_sheet_no,img_urls)
values ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6}
, '{7:yyyy/MM/dd HH:mm:ss}', '{8}', '{9}'
, '{10}', '{11}', '{12}', '0', '0'
, '{13}', '{14}', '{15}', '{16}', '{17}'
, '{18}', '0', {19}
, '{20}', '{21}', '{22}', '{23}'
, '{24}', '', '{25}', '{26}','{27}'
, '{28}', '{29}', '{30}')",
                 ord.ord_id, ord.status, ord.mc_id, ord.qty, ord.amount, ord.enable_qty, ord.enable_amount
, ord.create_time, ord.company, ord.sname, ord.mobile, ord.address, SqlText(ord.openid), ord.pay_type, ord.build_status, SqlText(cus_no), ord.card_pay, ord.flow_no
, ord.distribution_type, discount_amt, take_fee
, SqlText(cus_remark), wm_fee_bag, refund_amt, pay_weixin
,  SqlText(ord.cus_no), ord.salesman_id, SqlText(branch_no)
,ord.is_refund,SqlText(ord.origin_sheet_no),SqlText(ord.img_urls));
                Db.ExecuteScalar(sql2);
                #endregion   
                Db.CommitTran();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("OrderService->refund_order(0)", e.ToString(), ord_id, oper_id);
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        
        /// <summary>
        /// 创建订单
        /// </summary>
        /// <returns></returns>
        public void CreateWXPay(string open_id,out string wxpay_task_no, out string ord_id, string goods_ids, int ads_id, string distribution_type,
            string reach_time, string cus_remark, 
            string cus_no, string salesman_id, 
            string oper_id, string wx_open_id, int merId,string supcust_no , string platform)
        {
            //创建新订单
            ord_id = createOrdId();
            // Follows the same cart flow as Create, but stores the order as pay_type "0" and
            // unpaid (build_status "0"), with pay_weixin holding the amount due. After commit it
            // asks Appsetting.Wxsvr for a WeChat JSAPI payment task. A failed task request throws
            // after the order and the cart deletion are already committed.
            try
            {
                tr_order ord = new tr_order { card_pay = 0, flow_no = "" };//门店付款及单号移除
                Decimal take_fee = 0;//外卖配送费
                Decimal discount_amt = 0;
                Decimal wm_fee_bag = 0;
                Decimal refund_amt = 0;
                Decimal pay_weixin = 0;
                string loc = "'" + SqlText(goods_ids).Replace(",", "','") + "'";
                string sql = @"select a.* from tr_shopcart a where a.open_id = '" + SqlText(oper_id) + "' and a.goods_id in (" + loc + ") and isnull(trans_no,1)=1 order by a.row_index";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!dt.Any())
                    throw new RenritroException("请先选择商品");
                int row_index = 0;
                int num = 0;
                decimal all_qty = 0;

                Decimal total_qty = 0;
                Decimal total_amt = 0;
                string sql1 = "";
                string shopcart_ids = "";
                foreach (DataRow dr in dt.Rows)
                {
                    shopcart_ids += dr["shopcart_id"].ToString() + ",";
                    ///保存明细数据
                    row_index++;
                    Decimal new_price = Conv.ToDecimal(dr["price"]);
                    Decimal new_qty = Conv.ToDecimal(dr["qty"]);

                    Decimal new_amount = new_qty * new_price;//组合商品本身金额


                    sql1 += "insert into tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable, remark ) ";
                    sql1 += "values('" + ord_id + "', '" + row_index.ToString() + "', '" + SqlText(dr["goods_id"]) + "', " + new_qty.ToString() + ", " +
                        new_price.ToString() + ", " + new_amount.ToString() + ", '1', '" + SqlText(dr["remark"]) + "');\r\n ";
                    num++;
                    all_qty += new_qty;

                    total_qty += new_qty;
                    total_amt += new_amount;
                }

                // Branch lookup by supcust_no, falling back to "0001" when no displayed branch row
                // exists.
                sql = "select branch_no from bi_t_supcust_branch_rela where supcust_flag = 'C' and display_flag = '1' and supcust_no = '" + SqlText(supcust_no) + "'";
                string cmBranch = Db.ExecuteScalar(sql)?.ToString() ?? "0001";

                #region 批发注释
                ord.qty = total_qty;
                ord.amount = total_amt;
                ord.enable_qty = total_qty;
                ord.enable_amount = total_amt;

                AddressService adsdal = new AddressService(Db);
                tr_address adsmodel = adsdal.SelectById(ads_id);
                ord.address = adsmodel.address;
                ord.company = adsmodel.company;
                ord.mobile = adsmodel.mobile;
                ord.openid = wx_open_id;
                ord.sname = adsmodel.sname;
                ord.create_time = DateTime.Now;
                ord.ord_id = ord_id;
                ord.pay_type = "0";     //支付类型
                ord.status = "0";            //审核标识
                // Unpaid at creation; CommitWXPay later sets build_status "1", or CancelWXPay sets
                // "2".
                ord.build_status = "0";      //支付标识
                ord.mc_id = merId;
                ord.distribution_type = distribution_type;//配送方式
                ord.discount_amt = discount_amt;         //优惠
                ord.cus_no = cus_no;
                ord.salesman_id = salesman_id;
                ord.reach_time = reach_time;
                ord.cus_remark = cus_remark;

                if (ord.distribution_type != "1")//外卖才计算
                {
                    merchant_config mdal = new merchant_config(Db);
                    decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                    if (ord.enable_amount - ord.discount_amt < peisong_amt)
                    {
                        decimal wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));
                        take_fee = wm_fee;
                    }
                }
                // The amount due is goods − discount + fee; for example 80 − 0 + 10 gives 90.
                pay_weixin = ord.enable_amount - ord.discount_amt + take_fee;//应付金额

                try
                {
                    Db.BeginTran();

                    Db.ExecuteScalar(sql1);
                    if (shopcart_ids.Length > 0)
                        shopcart_ids = shopcart_ids.Substring(0, shopcart_ids.Length - 1);
                    string tmp_shopcart_ids = "'" + shopcart_ids.Replace(",", "','") + "'";

                    #region 清除购物车
                    string sql_del = "delete from tr_shopcart where shopcart_id in(" + tmp_shopcart_ids + ")  ";
                    Db.ExecuteScalar(sql_del);
                    #endregion

                    #region 插入订单
                    string sql2 = string.Format(@"insert into tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, company, sname,
                      mobile, address, openid, msg_hand, send_status, pay_type, build_status, cus_id, card_pay, flow_no, distribution_type, open_type,
                      discount_amt, take_fee, cus_remark, wm_fee_bag, refund_amt, pay_weixin, reach_time, cus_no, salesman_id,branch_no)
                      values ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6},
                        '{7:yyyy/MM/dd HH:mm:ss}', '{8}', '{9}', '{10}',
                        '{11}', '{12}', '0', '0', '{13}',
                        '{14}', '{15}', '{16}', '{17}',
                        '{18}', '0', {19}, '{20}', '{21}', '{22}',
                        '{23}', '{24}', '{25}', '{26}', '{27}','{28}')",
                     ord.ord_id, ord.status, ord.mc_id, ord.qty, ord.amount, ord.enable_qty, ord.enable_amount, ord.create_time, SqlText(ord.company), SqlText(ord.sname), SqlText(ord.mobile),
                     SqlText(ord.address), SqlText(ord.openid), SqlText(ord.pay_type), ord.build_status, SqlText(cus_no), ord.card_pay, ord.flow_no, SqlText(ord.distribution_type),
                     discount_amt, take_fee, SqlText(cus_remark), wm_fee_bag, refund_amt, pay_weixin, SqlText(reach_time),
                      SqlText(ord.cus_no), SqlText(ord.salesman_id), SqlText(cmBranch));

                    Db.ExecuteScalar(sql2);
                    #endregion

                    #region 自动审核通过
                    // Auto-pass runs here even though the order is still unpaid. Because pay_type
                    // is "0", CreateErpSheet also posts a ledger entry through WriteToPosFlow.
                    if (Appsetting.AutoPass == "1")
                    {
                        Pass(ord, oper_id, cmBranch, platform);
                    }
                    #endregion

                    Db.CommitTran();
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("OrderService->CreateWXPay(1)", e.ToString(), ord_id, oper_id);
                    Db.RollBackTran();
                    throw e;
                }
                #endregion

                #region 微信支付(批发付款)
                // Stays empty when nothing is due, so callers get an empty task number for a
                // zero-amount order.
                wxpay_task_no = "";
                if (pay_weixin > 0)
                {
                    #region 微信支付
                    Model.b2b.wxapp2 wxapp = new Model.b2b.wxapp2(Db);
                    // total_fee is sent in fen: pay_weixin 90.5 becomes "9050" through ×100 and
                    // the "0" format, which rounds any fraction of a fen.
                    var input = new
                    {
                        appid = wxapp.appid,
                        secret = wxapp.secret,
                        mcid = wxapp.mcid,
                        key = wxapp.key,
                        pd_FrpId = "CommonGoods",
                        notify_url = Appsetting.Pay_notify_url,
                        ord_id = ord.ord_id,
                        total_fee = (pay_weixin * 100).ToString("0"),
                        trade_type = "JSAPI",
                        open_id = open_id
                    };

                    // The service answers with JSON; an errId other than "0" raises errMsg as a
                    // RenritroException, otherwise task_no is returned to the caller.
                    string resultStr1 = RenritroRequest.Post(Appsetting.Wxsvr + "/wx_pay?t=create_task",
                         JsonConvert.SerializeObject(input));
                    ReadContextByJson r1 = new ReadContextByJson(resultStr1);
                    if (r1.Read("errId") != "0")
                    {
                        throw new RenritroException(r1.Read("errMsg"));
                    }
                    wxpay_task_no = r1.Read("task_no");
                    #endregion
                    ord_id = ord.ord_id;
                    
                }
                #endregion
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("OrderService->CreateWXPay(0)", e.ToString(), ord_id, oper_id);
                throw e;
            }
        }

        /// <summary>
        /// 创建订单(微信扫码支付)
        /// </summary>
        public void CreateWXQRCodePay(string goods_ids, int ads_id, string distribution_type,
            string reach_time, string cus_remark,
            string cus_no, string salesman_id,
            out string prepay_id, out string qrcode_url, out string ord_id, out decimal amt,
            string oper_id, string wx_open_id, int merId, string supcust_no, string platform)
        {
            //创建新订单
            ord_id = createOrdId();
            prepay_id = "";
            qrcode_url = "";
            amt = 0;

            // Follows the same cart flow, but after commit creates a WeChat QR-code payment using
            // the merchant account from sys_acc and returns prepay_id, qrcode_url and the amount.
            // The outputs are preset to empty and 0, so they hold those values when nothing is due
            // or when creation throws.
            try
            {
                tr_order ord = new tr_order { card_pay = 0, flow_no = "" };//门店付款及单号移除
                Decimal take_fee = 0;//外卖配送费
                Decimal discount_amt = 0;
                Decimal wm_fee_bag = 0;
                Decimal refund_amt = 0;
                Decimal pay_weixin = 0;
                string loc = "'" + SqlText(goods_ids).Replace(",", "','") + "'";
                string sql = @"select a.* from tr_shopcart a where a.open_id = '" + SqlText(oper_id) + "' and a.goods_id in (" + loc + ") and isnull(trans_no,1)=1 order by a.row_index";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!dt.Any())
                    throw new RenritroException("请先选择商品");
                int row_index = 0;
                int num = 0;
                decimal all_qty = 0;

                Decimal total_qty = 0;
                Decimal total_amt = 0;
                string sql1 = "";
                string shopcart_ids = "";
                foreach (DataRow dr in dt.Rows)
                {
                    shopcart_ids += dr["shopcart_id"].ToString() + ",";
                    ///保存明细数据
                    row_index++;
                    Decimal new_price = Conv.ToDecimal(dr["price"]);
                    Decimal new_qty = Conv.ToDecimal(dr["qty"]);

                    Decimal new_amount = new_qty * new_price;//组合商品本身金额


                    sql1 += "insert into tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable, remark ) ";
                    sql1 += "values('" + ord_id + "', '" + row_index.ToString() + "', '" + SqlText(dr["goods_id"]) + "', " + new_qty.ToString() + ", " +
                        new_price.ToString() + ", " + new_amount.ToString() + ", '1', '" + SqlText(dr["remark"]) + "');\r\n ";
                    num++;
                    all_qty += new_qty;

                    total_qty += new_qty;
                    total_amt += new_amount;
                }

                sql= "select branch_no from bi_t_supcust_branch_rela where supcust_flag = 'C' and display_flag = '1' and supcust_no = '" + SqlText(supcust_no) + "'";
                string cmBranch = Db.ExecuteScalar(sql)?.ToString() ?? "0001";

                ord.qty = total_qty;
                ord.amount = total_amt;
                ord.enable_qty = total_qty;
                ord.enable_amount = total_amt;

                AddressService adsdal = new AddressService(Db);
                tr_address adsmodel = adsdal.SelectById(ads_id);
                ord.address = adsmodel.address;
                ord.company = adsmodel.company;
                ord.mobile = adsmodel.mobile;
                ord.openid = wx_open_id;
                ord.sname = adsmodel.sname;
                ord.create_time = DateTime.Now;
                ord.ord_id = ord_id;
                ord.pay_type = "0";     //支付类型
                ord.status = "0";            //审核标识
                ord.build_status = "0";      //支付标识
                ord.mc_id = merId;
                ord.distribution_type = distribution_type;//配送方式
                ord.discount_amt = discount_amt;         //优惠
                ord.cus_no = cus_no;
                ord.salesman_id = salesman_id;
                ord.reach_time = reach_time;
                ord.cus_remark = cus_remark;

                if (ord.distribution_type != "1")//外卖才计算
                {
                    merchant_config mdal = new merchant_config(Db);
                    decimal peisong_amt = Conv.ToDecimal(mdal.SelectValue("peisong_amt"));//配送费起售价
                    if (ord.enable_amount - ord.discount_amt < peisong_amt)
                    {
                        decimal wm_fee = Conv.ToDecimal(mdal.SelectValue("take_fee"));
                        take_fee = wm_fee;
                    }
                }
                // For example, goods 120 with no discount and no fee gives 120; this is the amount
                // sent to Pay4Qrcode and returned in amt.
                pay_weixin = ord.enable_amount - ord.discount_amt + take_fee;//应付金额

                try
                {
                    Db.BeginTran();

                    Db.ExecuteScalar(sql1);
                    if (shopcart_ids.Length > 0)
                        shopcart_ids = shopcart_ids.Substring(0, shopcart_ids.Length - 1);
                    string tmp_shopcart_ids = "'" + shopcart_ids.Replace(",", "','") + "'";

                    #region 清除购物车
                    string sql_del = "delete from tr_shopcart where shopcart_id in(" + tmp_shopcart_ids + ")  ";
                    Db.ExecuteScalar(sql_del);
                    #endregion

                    #region 插入订单
                    string sql2 = string.Format(@"insert into tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, company, sname,
                      mobile, address, openid, msg_hand, send_status, pay_type, build_status, cus_id, card_pay, flow_no, distribution_type, open_type,
                      discount_amt, take_fee, cus_remark, wm_fee_bag, refund_amt, pay_weixin, reach_time, cus_no, salesman_id,branch_no)
                      values ('{0}', '{1}', '{2}', {3}, {4}, {5}, {6},
                        '{7:yyyy/MM/dd HH:mm:ss}', '{8}', '{9}', '{10}',
                        '{11}', '{12}', '0', '0', '{13}',
                        '{14}', '{15}', '{16}', '{17}',
                        '{18}', '0', {19}, '{20}', '{21}', '{22}',
                        '{23}', '{24}', '{25}', '{26}', '{27}','{28}')",
                     ord.ord_id, ord.status, ord.mc_id, ord.qty, ord.amount, ord.enable_qty, ord.enable_amount, ord.create_time, SqlText(ord.company), SqlText(ord.sname), SqlText(ord.mobile),
                     SqlText(ord.address), SqlText(ord.openid), SqlText(ord.pay_type), ord.build_status, SqlText(cus_no), ord.card_pay, ord.flow_no, SqlText(ord.distribution_type),
                     discount_amt, take_fee, SqlText(cus_remark), wm_fee_bag, refund_amt, pay_weixin, SqlText(reach_time),
                      SqlText(ord.cus_no), SqlText(ord.salesman_id), SqlText(cmBranch));

                    Db.ExecuteScalar(sql2);
                    #endregion
                    
                    #region 自动审核通过
                    if (Appsetting.AutoPass == "1")
                    {
                        Pass(ord, oper_id,cmBranch , platform);
                    }
                    #endregion

                    Db.CommitTran();
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("OrderService->CreateWXQRCodePay(1)", e.ToString(), ord_id, oper_id);
                    Db.RollBackTran();
                    throw e;
                }

                #region 微信扫码支付
                if (pay_weixin > 0)
                {
                    sys_acc syszh = new sys_acc(Db);
                    var modelc = syszh.Select();
                    // A missing account row raises an error after the order has already been
                    // committed.
                    if (modelc == null)
                    {
                        throw new RenritroException("未初始化微信商家帐户");
                    }
                    
                    WxpayConfig config = new WxpayConfig(modelc.wx_appid, modelc.wx_secret, modelc.wx_mcid, modelc.wx_paykey);
                    WxpayOrder payOrder = new WxpayOrder(config);

                    // Pay4Qrcode receives the amount in yuan together with the notify URL and
                    // client IP. On false, the full request context and the response text are
                    // logged, and the response text is included in the thrown message.
                    bool result = payOrder.Pay4Qrcode(Appsetting.Pay_notify_url, ord_id, pay_weixin, "common goods", Appsetting.Client_ip, out string returnStr, out prepay_id, out qrcode_url);
                    if (!result)
                    {
                        LogHelper.WriteLog("Pay4Qrcode()", "微信预支付失败", modelc.wx_appid, modelc.wx_mcid, Appsetting.Pay_notify_url, ord_id, pay_weixin.ToString(), "common goods",Appsetting.Client_ip, returnStr, prepay_id, qrcode_url);
                        throw new RenritroException("微信预付账单生成失败:" + returnStr);
                    }
                    // amt is set only after the QR payment was created.
                    amt = pay_weixin;
                }
                #endregion
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("OrderService->CreateWXQRCodePay(0)", e.ToString(), ord_id, oper_id);
                throw;
            }
        }

        /// <summary>
        /// 获取订单支付状态
        /// </summary>
        public string GetOrderBuildStatus(string ord_id)
        {
            // Reads with nolock so a status poll does not wait on open transactions. An unknown
            // order throws; otherwise the raw code is returned: "0" unpaid, "1" paid, or "2" after
            // CancelWXPay.
            string sql = "select build_status from tr_order with(nolock) where ord_id='" + SqlText(ord_id) + "'";
            string status = Db.ExecuteScalar(sql)?.ToString();
            if (status == null)
            {
                throw new RenritroException("不存在单据");
            }
            return status;
        }
        /// <summary>
        /// 取消订单
        /// </summary>
        public void CancelOrder(string ord_id,string oper_id)
        {
            // Cancels an order that is neither reviewed nor paid by moving its active lines back
            // into the user's cart and deleting its lines, all in one transaction. The tr_order
            // row itself is not changed here.
            try
            {
                Db.BeginTran();
                //检查订单状态
                string sql = "select status,build_status from tr_order with(nolock) where ord_id='" + SqlText(ord_id) + "' ";
                DataTable dt = Db.ExecuteToTable(sql);
                if (!(dt.Rows.Count > 0))
                {
                    throw new Exception("订单不存在");
                }
                if (ValueHelper.FirstOrDefault(dt, "status") != "0")
                {
                    throw new Exception("商家已接单，无法取消");
                }
                // Any build_status other than "1" is allowed, so an order cleared by CancelWXPay
                // ("2") can still be cancelled.
                if (ValueHelper.FirstOrDefault(dt, "build_status") == "1")
                {
                    throw new Exception("订单已支付，无法取消");
                }
                //归还购物车
                sql = @"delete from tr_shopcart 
                where open_id='" + SqlText(oper_id) + @"' and goods_id in(select goods_id from tr_order_item where ord_id = '" + SqlText(ord_id) + "' and enable='1') ";
                Db.ExecuteScalar(sql);
                sql = "select isnull(max(row_index),0) row_index from tr_shopcart with(nolock) where open_id='" + SqlText(oper_id) + "' ";
                int.TryParse(Db.ExecuteScalar(sql)?.ToString(), out int ord_index);
                sql = $@"insert into tr_shopcart(open_id, row_index, goods_id, price, qty, amount, create_time)
                select '{SqlText(oper_id)}', row_index +{ord_index}, goods_id, price, qty, amount, getdate()
                from tr_order_item
                where ord_id='{SqlText(ord_id)}' and enable='1'";
                Db.ExecuteScalar(sql);
                //删除订单
                sql = "delete from tr_order_item where ord_id='" + SqlText(ord_id) + "'";
                Db.ExecuteScalar(sql);
                Db.CommitTran();
            }
            catch (Exception e)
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
        /// 获取未发货订单
        /// </summary>
        public DataTable GetOrderListAir(int day_num, string keyword, string oper_id)
        {
            // Lists up to 300 paid, not-yet-sent (send_status "0"), non-return orders of the
            // customer created within the last day_num days, newest first. For example, day_num 7
            // keeps orders whose create date is on or after the date seven days back; day_num 0
            // keeps only today's.
            string filter = "";
            day_num = 0 - day_num;
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(day_num);
            string date1 = dt.ToString("yyyy-MM-dd");
            filter += " and convert(varchar(10),a.create_time,120) >= '" + date1 + "' ";

            // A keyword keeps an order only if at least one active line matches it, either by the
            // order id or by the goods name.
            if (!string.IsNullOrEmpty(keyword))
            {
                filter += " and exists(select 1 from tr_order_item i with(nolock)" +
                   $" inner join goods g with(nolock) on g.goods_id=i.goods_id where i.enable = '1' and i.ord_id = a.ord_id and(i.ord_id like '%{SqlText(keyword)}%' or g.goods_name like '%{SqlText(keyword)}%')) ";
            }
            string sql = $@"select top 300 a.ord_id,a.sname,a.address,a.reach_time,a.create_time,a.enable_amount,
            (case when a.status='0' then '待审' when a.status='1' then '已审' else '拒绝' end) status 
            from tr_order a with(nolock) 
            where (a.is_refund!=1 or a.is_refund is null) and a.cus_no='{SqlText(oper_id)}' and a.build_status='1' and a.send_status = '0' " + filter + @" 
            order by a.create_time desc ";

            return Db.ExecuteToTable(sql);
        }
        /// <summary>
        /// 获取商品订单
        /// </summary>
        public DataTable GetOrderListCom(int day_num,string keyword,string oper_id)
        {
            // Same window and keyword rules as GetOrderListAir, but for sent orders (send_status
            // "1"), labelled 拒绝 when status is "2" and 已送出 otherwise.
            day_num = 0 - day_num;
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(day_num);
            string date1 = dt.ToString("yyyy-MM-dd");
            string filter = "";
            if (!string.IsNullOrEmpty(keyword))
            {

                filter += " and exists(select 1 from tr_order_item i with(nolock)" +
                    $" inner join goods g with(nolock) on g.goods_id = i.goods_id where i.enable = '1' and i.ord_id = a.ord_id and(i.ord_id like '%{SqlText(keyword)}%' or g.goods_name like '%{SqlText(keyword)}%')) ";
            }
            string sql = $@"select top 300 a.ord_id,a.sname,a.address,a.create_time,a.enable_amount,(case when a.status = '2' then '拒绝' else '已送出' end) status
                            from tr_order a with(nolock) 
                            where (a.is_refund!=1 or a.is_refund is null) and a.cus_no = '{ SqlText(oper_id)}'
                            and a.build_status = '1' and a.send_status = '1' and convert(varchar(10), a.create_time, 120) >= '{date1}'  " + filter + @" 
                            order by a.create_time desc ";
            return Db.ExecuteToTable(sql);
        }

        public DataTable GetGroupOrderList(int day_num,string keyword,string oper_id) {
            // Head-office view: only a customer with is_branch "1" may list approved, paid orders
            // of every customer in its supcust_group since day_num days ago, with each store's
            // name. An unknown customer or a missing branch flag throws.
            string sql = $@"select supcust_no,isnull(is_branch,'0') is_branch,supcust_group 
                            from bi_t_supcust_info where supcust_no='{SqlText(oper_id)}' and supcust_flag='C' ";
            DataTable dt = Db.ExecuteToTable(sql);
            if (dt.Rows.Count == 0)
                throw new Exception("客户不存在");
            if (dt.Rows[0]["is_branch"].ToString() != "1")
                throw new Exception("无总部权限");
            string supcust_group = ValueHelper.FirstOrDefault(dt, "supcust_group");

            day_num = 0 - day_num;
            DateTime dt1 = DateTime.Now;
            dt1 = dt1.AddDays(day_num);
            string date1 = dt1.ToString("yyyy-MM-dd");

            // The keyword filter is always applied here. An empty keyword builds like '%%', so an
            // order is kept when it has at least one active line whose goods exist.
            sql = $@"select a.ord_id, a.sname, a.address, a.create_time, a.enable_amount, b.sup_name
                          , (case when a.send_status = '1' then '已发货' else '待发货' end) status
                          from tr_order a with(nolock) 
                          left join (select supcust_no, sup_name from bi_t_supcust_info where supcust_group = '{SqlText(supcust_group)}' and supcust_flag = 'C') b on b.supcust_no = a.cus_no
                          where a.build_status = '1' and a.status = '1' and convert(varchar(10), a.create_time, 120) >= '{date1}'
                          and a.cus_no in (select supcust_no from bi_t_supcust_info where supcust_group = '{SqlText(supcust_group)}' and supcust_flag = 'C')
                          and exists(select 1 from tr_order_item i  with(nolock) inner join goods g on g.goods_id = i.goods_id
                                     where i.enable = '1' and i.ord_id = a.ord_id and (i.ord_id like '%{SqlText(keyword)}%' or g.goods_name like '%{SqlText(keyword)}%'))
                          order by a.cus_no, a.create_time desc";
            return Db.ExecuteToTable(sql);

        }

        /// <summary>
        /// 获取业务员的订单列表
        /// </summary>
        public DataTable GetSalesmanOrderList(string salesman_id, string keyword)
        {
            // Lists a salesman's paid orders that match the keyword in the order id or contact
            // name. pay_status is 已付款 for pay types "0" and "3". Status checks review before
            // shipment, so a rejected order shows 拒绝 whatever its send_status. item_num and
            // item_sum count and total the active lines.
            string sql = $@"select a.ord_id, a.cus_no, a.sname, a.address, a.create_time,
                            (case when (a.pay_type = '0' or a.pay_type = '3') then '已付款' else '未付款' end) pay_status,
                            (case when a.status = '0' then '待审' when a.status = '2' then '拒绝' when a.send_status = '1' then '已发货' else '待发货' end) status,
                            isnull(b.item_num, 0) item_num, isnull(b.item_sum, 0) item_sum
                            from tr_order a with(nolock) 
                            left join (select ord_id, count(ord_id) item_num, sum(amount) item_sum from tr_order_item with(nolock) 
                                       where enable = '1' group by ord_id) b on a.ord_id = b.ord_id
                            where a.salesman_id = '{SqlText(salesman_id)}' and a.build_status = '1' and (a.ord_id like '%{SqlText(keyword)}%' or a.sname like '%{SqlText(keyword)}%')
                            order by a.create_time desc";
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        public void GetOrder(string ord_id, out tr_order ord, out DataTable dtLine)
        {
            // Loads the order with nolock, throws for an unknown id, and copies only the fields
            // the detail view uses into a new tr_order.
            string sql = "select * from tr_order with(nolock) where ord_id = '" + SqlText(ord_id) + "'";
            var order = Db.ExecuteToModel<Db.DbModels.tr_order>(sql);
            if (order == null)
            {
                throw new RenritroException("不存在单据");
            }

            ord = new tr_order
            {
                ord_id = order.ord_id,
                create_time = order.create_time,
                sname = order.sname,
                mobile = order.mobile,
                address = order.address,
                qty = order.qty,
                amount = order.amount,
                enable_qty = order.enable_qty,
                enable_amount = order.enable_amount,
                status = order.status,
                build_status = order.build_status,
                send_status = order.send_status,
                pay_type = order.pay_type,
                cus_remark = order.cus_remark,
                cus_no = order.cus_no,
                reach_time = order.reach_time
            };
            // Lines come with goods data in row order; small_img_full_url is Appsetting.Imgsvr
            // followed by small_img_url, or empty when the image field is empty.
            sql = @"select a.*, b.goods_no, b.goods_name, b.unit_no, b.small_img_url,
                            (case when isnull(b.small_img_url, '') = '' then '' else '" + Appsetting.Imgsvr + @"' + b.small_img_url end) as small_img_full_url
                            from tr_order_item a with(nolock) 
                            left join goods b on a.goods_id = b.goods_id
                            where a.ord_id = '" + SqlText(ord_id) + @"'
                            order by a.row_index";
            dtLine = Db.ExecuteToTable(sql);
        }


        /// <summary>
        /// 获取自提码
        /// </summary>
        public DataTable GetToTheCode(string oper_id)
        {
            // Lists the customer's approved pickup orders (distribution_type "1") with their
            // pickup codes. Unsent orders always appear; sent ones stay listed until five days
            // after creation.
            string sql = @"select send_status, to_the_code, ord_id, convert(varchar(16), create_time, 120) create_time
            from tr_order
            where cus_no = '" + SqlText(oper_id) + @"'
              and status = '1'
              and distribution_type = '1'
              and (send_status = '0' or (send_status = '1' and dateadd(day, 5, create_time) > getdate()))
            order by create_time desc";
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 获取优惠活动
        /// </summary>
        public decimal GetDiscountByCus(string cus_no, decimal ord_amount)
        {
            // Returns the dis_amt of one active campaign for an order amount. Campaigns valid
            // today are scanned from the largest dis_amt down, and the first with condition_amt <=
            // ord_amount applies if it is type "1". Any matching type also applies when a type "2"
            // campaign exists and the customer has no order yet. For example, campaigns of 20
            // (needs 200) and 10 (needs 100) with amount 150: 20 is skipped and 10 is returned.
            Decimal discount = 0;
            //活动有两种1是满足金额的及优惠，2是是免配送费的，发货单等于0的就是免费送，大于0的自取为优惠

            string sql = $@"select *
            from tb_discount
            where status = '2'
              and convert(varchar(10), start_time, 120) <= '{DateTime.Now:yyyy-MM-dd}'
              and convert(varchar(10), end_time, 120) >= '{DateTime.Now:yyyy-MM-dd}'
            order by dis_amt desc ";
            DataTable dt = Db.ExecuteToTable(sql);

            if (!(dt.Rows.Count > 0))
                discount = 0;
            else
            {
                bool first_flag = false;
                // The first-order lookup runs only when at least one type "2" campaign is active.
                DataRow[] drs = dt.Select("dis_type='2'");
                if (drs.Length > 0)
                {
                    sql = "select 1 from tr_order where cus_no='" + SqlText(cus_no) + "' ";
                    DataTable dt1 = Db.ExecuteToTable(sql);
                    if (!(dt1.Rows.Count > 0))
                        first_flag = true;
                }
                decimal cond_amt = 0;

                foreach (DataRow dr in dt.Rows)
                {
                    cond_amt = Conv.ToDecimal(dr["condition_amt"].ToString());
                    if (cond_amt <= ord_amount)
                    {
                        //下单金额大于满足金额，得优惠
                        string dis_type = dr["dis_type"].ToString();
                        // The loop stops at the first campaign that applies, so only one discount
                        // is returned and the amounts never add up.
                        if ((dis_type == "1") || (first_flag == true))//减优惠直接优惠
                        {
                            discount = Conv.ToDecimal(dr["dis_amt"].ToString());
                            break;
                        }
                    }
                }
            }
            return discount;
        }
                

        /// <summary>
        /// 获取出库单列表
        /// </summary>
        public DataTable GetSOSheetList(DateTime date1, DateTime date2, string oper_id,string cust_no,string keyword)
        {
            // Lists the customer's sales-out sheets with approve_flag "0" or "1" in the date
            // range, newest sheet number first. status is "1" when a receive record exists under
            // cust_no, and a keyword narrows by sheet number.
            string sql = $@"select a.sheet_no , a.cust_no , a.real_amount , a.total_amount , a.approve_flag
                            , convert(varchar(10), a.oper_date, 120) oper_date, (case when b.sheet_no is null then '0' else '1' end) status
                            from sm_t_salesheet a with(nolock) 
                            left join (select sheet_no from sm_t_salesheet_receive where cust_no = '{SqlText(cust_no)}') b on a.sheet_no = b.sheet_no
                            where a.cust_no = '{SqlText(oper_id)}' and a.approve_flag in ('0', '1')
                            and convert(varchar(10), a.oper_date, 120) >= '{ValueHelper.ToMinTime(date1)}'
                            and convert(varchar(10), a.oper_date, 120) <= '{ValueHelper.ToMaxTime(date2)}'";
            if (!String.IsNullOrWhiteSpace(keyword))
            {
                sql += $"and a.sheet_no like '%{SqlText(keyword)}%' ";
            }
            sql += @"order by a.sheet_no desc ";
            return Db.ExecuteToTable(sql);
        }
        /// <summary>
        /// 获取出库单详情
        /// </summary>
        public void GetSOSheetDetail(string sheet_no, out DataTable dt, out DataTable lines)
        {
            // Returns the sheet header, with the customer's name and whether receipt has been
            // recorded, plus its lines with item names and each line's uuid.
            string sql = $@"select a.sheet_no, a.cust_no, a.real_amount, a.total_amount, a.approve_flag
                             , convert(varchar(19), a.oper_date, 120) oper_date, b.sup_name, (case when c.sheet_no is null then '0' else '1' end) status
                             from sm_t_salesheet a with(nolock) 
                             left join (select supcust_no, sup_name from bi_t_supcust_info where supcust_flag = 'C') b on a.cust_no = b.supcust_no
                             left join sm_t_salesheet_receive c on a.sheet_no = c.sheet_no
                             where a.sheet_no = '" + SqlText(sheet_no) + @"'";
            dt = Db.ExecuteToTable(sql);
            sql = @"select a.uuid,a.item_no, a.unit_no, a.real_price sale_price, a.real_price, a.sale_qnty, a.sale_money, b.item_name
                          from sm_t_salesheet_detail a with(nolock) 
                          left join bi_t_item_info b with(nolock) on a.item_no = b.item_no
                          where a.sheet_no = '" + SqlText(sheet_no) + "'";
            lines = Db.ExecuteToTable(sql);
        }


        /// <summary>
        /// 获取入库单列表
        /// </summary>
        public DataTable GetRISheetList(DateTime date1, DateTime date2, string oper_id,string keyword)
        {
            // Lists the customer's inbound stock sheets of trans_no "D" with approve_flag "0" or
            // "1" in the date range, comparing oper_date directly instead of as text, newest sheet
            // number first.
            string sql = $@"select a.sheet_no, a.supcust_no, a.inout_amount, a.total_amount, a.approve_flag, convert(varchar(10), a.oper_date, 120) oper_date
                            from ic_t_inout_store_master a with(nolock) 
                            where a.supcust_no = '{SqlText(oper_id)}' and a.approve_flag in ('0', '1') and a.trans_no = 'D'
                            and a.oper_date >= '{ValueHelper.ToMinTime(date1)}' and a.oper_date <= '{ValueHelper.ToMaxTime(date2)}'";
                if(keyword != "") {
                    sql += $"and a.sheet_no like '%{SqlText(keyword)}%'";
                }
            sql += "order by a.sheet_no desc ";
            return Db.ExecuteToTable(sql);
        }
        /// <summary>
        /// 获取入库单详情
        /// </summary>
        public void GetRISheetDetail(string sheet_no, out DataTable dt, out DataTable lines)
        {
            // Returns the inbound sheet header with the supplier name and its lines in flow_id
            // order with item names.
            string sql = $@"select a.sheet_no, a.supcust_no, a.inout_amount, a.total_amount, a.approve_flag
                             , convert(varchar(10), a.oper_date, 120) oper_date, b.sup_name
                             from ic_t_inout_store_master a with(nolock) 
                             left join (select supcust_no, sup_name from bi_t_supcust_info where supcust_flag = 'C') b on a.supcust_no = b.supcust_no
                             where a.sheet_no = '" + SqlText(sheet_no) + @"'";
            dt = Db.ExecuteToTable(sql);
            sql = @"select a.item_no, a.unit_no, a.valid_price, a.in_qty, a.sub_amount, b.item_name
                          from ic_t_inout_store_detail a with(nolock) 
                          left join bi_t_item_info b with(nolock) on a.item_no = b.item_no
                          where a.sheet_no = '" + SqlText(sheet_no) + @"'
                          order by flow_id";
            lines = Db.ExecuteToTable(sql);
        }

        
        /// <summary>
        /// 业务员确认收货
        /// </summary>
        public void ReceiveSOSheet(string sheet_no, string remark, string oper_id,string wx_open_id)
        {
            // Records receipt of a sales-out sheet once only. It then sets send_status "2" on
            // tr_order rows whose sheet_no equals that sheet's voucher_no, sending both statements
            // as one batch inside a transaction.
            try
            {
                Db.BeginTran();
                string sql = "select 1 from sm_t_salesheet_receive where sheet_no='" + SqlText(sheet_no) + "'";
                DataTable dt = Db.ExecuteToTable(sql);
                // An existing receive record aborts before anything is written, so a second
                // confirmation throws "出库单已确认收货".
                if (dt.Rows.Count > 0)
                {
                    throw new Exception("出库单已确认收货");
                }
                sql = @"insert into sm_t_salesheet_receive(sheet_no, cust_no, open_id, oper_date, remark)
                values ('" + SqlText(sheet_no) + "', '" + SqlText(oper_id) + "', '" + SqlText(wx_open_id) + "', getdate(), '" + SqlText(remark) + "');";
                sql += @"update tr_order set send_status = '2'
                where sheet_no in (select voucher_no from sm_t_salesheet
                    where sheet_no = '" + SqlText(sheet_no) + "')";
                Db.ExecuteScalar(sql);
                Db.CommitTran();
            }
            catch (Exception e)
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
        /// 借方发生额（欠钱）,贷方发生额(已结清)
        /// </summary>
        /// <param name="cus_no"></param>
        /// <param name="ori_ord_id"></param>
        /// <param name="amount"></param>
        public void WriteToPosFlow(string cus_no, string ori_ord_id, Decimal amount)
        {
            // Posts an amount to the customer ledger. It inserts a master sheet numbered by
            // GetNewOrderCode with the pre-posting balance in num3, inserts one detail row with
            // kk_cash equal to the amount, then marks the master approved. No transaction is
            // opened here, so all three writes belong to the caller's transaction.
            try
            {
                // The balance is read before the new sheet is written, so num3 holds the position
                // before this posting.
                decimal balance = GetBalance(cus_no);
                Model.b2b.rp_t_supcust_fy_master master = new Model.b2b.rp_t_supcust_fy_master
                {
                    sheet_no = GetNewOrderCode(),
                    supcust_no = cus_no,
                    supcust_flag = "C",
                    pay_type = "-",
                    pay_date = DateTime.Now,
                    old_no = ori_ord_id,
                    oper_id = "1001",
                    oper_date = DateTime.Now,
                    approve_flag = "0",
                    approve_man = "",
                    approve_date = DateTime.MinValue,
                    is_payed = "0",
                    sale_man = "",
                    branch_no = "0001",
                    cm_branch = "00",
                    other1 = "B2B订单支付" + amount.ToString(),
                    other2 = "",
                    other3 = "",
                    num1 = 0,
                    num2 = 0,
                    num3 = balance,
                    total_amount = 0,
                    paid_amount = 0,//实付金额
                    pay_way = "",
                    pay_name = ""
                };
                // The master is inserted unapproved first and approved only after its detail row
                // exists.
                Db.Insert(master);

                //FY-记录这笔业务流水的明细情况rp_t_supcust_fy_detail;
                string sql = "select isnull(max(flow_id),0)+1 as flow_id from rp_t_supcust_fy_detail ";
                // flow_id is the table-wide maximum plus 1, or 1 when the table is empty.
                int.TryParse(Db.ExecuteScalar(sql)?.ToString(), out int flow_id);
                Model.b2b.rp_t_supcust_fy_detail detail = new Model.b2b.rp_t_supcust_fy_detail()
                {
                    sheet_no = master.sheet_no,//使用的是收款的凭单号
                    flow_id = flow_id,
                    kk_cash = amount,
                    other1 = "",
                    other2 = "",
                    other3 = "",
                    num1 = 0,
                    num2 = 0,
                    num3 = 0
                };
                Db.Insert(detail);

                master.approve_flag = "1";
                master.approve_man = "1001";
                master.approve_date = DateTime.Now;

                // Only the three approval columns are written, keyed on sheet_no.
                Db.Update(master, "sheet_no", "approve_flag,approve_man,approve_date");


            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 获取线下客户单号
        /// </summary>	
        private string GetNewOrderCode()
        {
            // Advances the HM counter in sys_t_sheet_no, wrapping from 9999 back to 1, and returns
            // HM00 + yyMMdd + four digits. For example, a stored 41 becomes 42 and gives HM00
            // followed by the date and 0042. A missing counter row returns an empty string and
            // changes nothing.
            string sql = "select sheet_value from sys_t_sheet_no  where sheet_id='HM'";
            object index_obj = Db.ExecuteScalar(sql);
            if (index_obj == null || index_obj == DBNull.Value)
            {
                return "";
            }
            int.TryParse(index_obj.ToString(), out int index);
            index++;
            if (index > 9999)
            {
                index = 1;
            }
            sql = "update sys_t_sheet_no set sheet_value=" + index.ToString() + " where sheet_id='HM'";
            // The counter is read and written in two separate statements; the new value is stored
            // before the number is returned.
            Db.ExecuteScalar(sql);
            return "HM00" + DateTime.Now.ToString("yyMMdd") + index.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 根据订单号查询订单
        /// </summary>
        public tr_order SelectById(string ord_id)
        {
            // Reads one order with nolock; the result is whatever ExecuteToModel returns when no
            // row matches, which callers here test against null.
            string sql = "select * from tr_order with(nolock) where ord_id = '" + SqlText(ord_id) + "'";
            return Db.ExecuteToModel<tr_order>(sql);
        }

        /// <summary>
        /// 审核通过
        /// </summary>
        public void Pass(tr_order ord, string oper_id, string branch_no, string platform)
        {
            // Approves an order. It takes a new SS sheet number, issues a pickup code when
            // distribution_type is "1", stores status "1" with the sheet number and operator,
            // writes the ERP order sheet, and for WX sends an acceptance message. The passed ord
            // object is changed in place, so the caller sees the new status, sheet number and
            // code.
            string sheet_no = CreateNewSheetNo();
            string ord_str = "用户接单成功";
            if (ord.distribution_type == "1")
            {
                ord.to_the_code = GetToTheCode();
                ord_str += ",自提码：" + ord.to_the_code;
            }
            ord.status = "1";
            ord.sheet_no = sheet_no;
            ord.check_oper_id = oper_id;

            // Only these four columns are saved; the rest of ord is not written here.
            Db.Update(ord, "ord_id", "status,to_the_code,check_oper_id,sheet_no");

            #region 生成销售出库单
            CreateErpSheet(ord, sheet_no, oper_id, branch_no);
            #endregion

            #region 审核成功通知执行
            if (platform == "WX")
            {
                if (ord.openid != null && ord.openid.Length > 20)
                {
                    message_parsDAL pdal = new message_parsDAL(Db);
                    // Template 102 is looked up for the order's merchant; without a row for it no
                    // acceptance message is sent, and the approval still stands.
                    int temp_id = 102;
                    Model.b2b.message_pars mpars = pdal.SelectById(ord.mc_id, temp_id);
                    if (mpars != null)
                    {
                        message_sale_demo md = new message_sale_demo();
                        string url = Appsetting.Send_url + "/order_detail.html?order_id=" + ord.ord_id;
                        string title = mpars.title;
                        string json_str = md.get_mall_order_accept_demo(ord.openid, mpars.template_id.ToString(),
                                    url, title, ord_str, ord.ord_id, ord.enable_amount.ToString(), GetPayType(ord.pay_type), DateTime.Now.ToString("yyyy-MM-dd"));
                        MessageService ms = new MessageService();
                        ms.Create(json_str);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// 创建新单据号
        /// </summary>
        private string CreateNewSheetNo()
        {
            // Same counter scheme as GetNewOrderCode, but under sheet_id SS with prefix SS00. A
            // missing counter row returns an empty string, which Pass then stores as the order's
            // sheet_no.
            string sql = @"select sheet_value from sys_t_sheet_no where sheet_id='SS'";
            object index_obj = Db.ExecuteScalar(sql);
            if (index_obj == null || index_obj == DBNull.Value)
            {
                return "";
            }
            int.TryParse(index_obj.ToString(), out int index);
            index++;
            if (index > 9999)
            {
                index = 1;
            }
            sql = "update sys_t_sheet_no set sheet_value=" + index.ToString() + " where sheet_id='SS'";
            Db.ExecuteScalar(sql);
            return "SS00" + DateTime.Now.ToString("yyMMdd") + index.ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 生成自提码
        /// </summary>
        public string GetToTheCode()
        {
            // Turns four random bytes into an unsigned 32-bit number, takes it modulo 1,000,000
            // and left-pads to six digits: 4,294,967,295 gives 967295 and 42 gives 000042. Codes
            // are not checked against existing orders.
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            string code = (BitConverter.ToUInt32(buffer, 0) % 1000000).ToString().PadLeft(6, '0');
            return code;
        }

        #region 生成出库单

        private void CreateErpSheet(tr_order ord, string sheet_no, string oper_id,string branch_no)
        {
            // Copies the order into the ERP tables: one co_t_order_main under sheet_no, then one
            // co_t_order_child per active line in row order. For pay types "0" and "2", a ledger
            // entry follows.
            string sql = @"select i.*,g.unit_no as item_unit,g.barcode from tr_order_item i with(nolock) 
                            left join goods g with(nolock) on g.goods_id=i.goods_id
                            where i.ord_id='" + SqlText(ord.ord_id) + @"' and enable='1' order by row_index";
            DataTable dt = Db.ExecuteToTable(sql);
            // The header is keyed by sheet_no with the customer as sup_no, the order id in other1,
            // "B2B" in other2 and the discount in num1.
            co_t_order_main maser = new co_t_order_main()
            {
                sheet_no = sheet_no,
                p_sheet_no = "",
                sup_no = ord.cus_no,
                oper_id = "1001",
                total_amount = ord.enable_amount,
                co_sheetno = "",
                paid_amount = 0,
                trans_no = "S",
                order_status = "0",
                approve_flag = "0",
                agree_inhand = "",
                coin_code = "RMB",
                branch_no = branch_no,
                sale_way = "A",
                memo = ord.cus_remark,
                other1 = ord.ord_id,
                other2 = "B2B",
                cm_branch = "00",
                approve_man = "",
                approve_date = DateTime.Now,
                num1 = ord.discount_amt,
                num2 = 0,
                num3 = 0,
                update_time = DateTime.Now,
                ask_no = "",
                sname = ord.sname,
                mobile = ord.mobile,
                address = ord.address
            };

            DateTime tm;
            // oper_date and valid_date use reach_time only when it is non-empty and later than
            // now; otherwise both are now.
            if (ord.reach_time != "" && Conv.ToDateTime(ord.reach_time) > DateTime.Now)
            {
                tm = Conv.ToDateTime(ord.reach_time);
            }
            else
            {
                tm = DateTime.Now;
            }
            maser.oper_date = tm;
            maser.valid_date = tm;
            Db.Insert(maser);
            int index = 0;
            sql = "";
            foreach (DataRow dr in dt.Rows)
            {
                index++;
                sql += "insert into co_t_order_child(sheet_no,item_no,unit_no,unit_factor,in_price,order_qnty,sub_amount,real_qty,tax_rate,pay_percent";
                sql += ",other1,other2,other3,num1,num2,num3,sheet_sort,discount,voucher_no,out_qty,packqty,sgqty,ordmemo,month_sale,barcode) ";
                // Each child row gets unit_factor 1 and the line's price, qty and amount. The
                // remark goes into other1, the order id into other2, the 1-based position into
                // sheet_sort and 1 into discount.
                sql += "values('" + sheet_no + "','" + SqlText(dr["goods_id"]) + "','" + SqlText(dr["item_unit"]) + "','1','" + dr["price"].ToString() + "','" + dr["qty"].ToString() + "' ";
                sql += ",'" + dr["amount"].ToString() + "',0,0,0,'" + SqlText(dr["remark"]) + "','" + SqlText(ord.ord_id) + "','',0,0,0," + index.ToString() + ",1,'',0,0,0,'',0,'" + SqlText(dr["barcode"]) + "');\r\n ";
            }
            Db.ExecuteScalar(sql);

            if (ord.pay_type == "0" || ord.pay_type == "2")
            {
                // The amount posted is ord.pay_weixin as held on the object passed in, recorded
                // against the new sheet number.
                WriteToPosFlow(ord.cus_no, sheet_no, ord.pay_weixin);
            }
        }

        private Db.DbModels.bi_t_item_info GetGoods(string item_no)
        {
            // Reads one bi_t_item_info row by item_no.
            string sql = "select * from bi_t_item_info with(nolock) where item_no='" + SqlText(item_no) + "'";
            return Db.ExecuteToModel<Db.DbModels.bi_t_item_info>(sql);
        }

        #endregion

        /// <summary>
        /// 获取支付方式名
        /// </summary>
        /// <param name="pay_type"></param>
        /// <returns></returns>
        public string GetPayType(string pay_type)
        {
            // Maps pay codes to the names shown in the acceptance message: "0" WeChat, "1" credit,
            // "2" Alipay. Any other code, including null, becomes 其他支付.
            switch (pay_type)
            {
                case "0":
                    return "微信支付";
                case "1":
                    return "信用支付";
                case "2":
                    return "支付宝支付";
                default:
                    return "其他支付";
            }
        }
    }
}
