/*
 * End-to-end tests that drive the B2B mini-program's cart, order, WeChat payment, delivery-note,
 * return, value-card recharge and WeChat identity routes over HTTP, then check both the JSON
 * replies and the database rows read back through Client.Sql. Short wrappers pick the route (O and
 * K send GETs, OP and KP send POSTs), and Ok and Err turn each reply into an assertion. Most tests
 * start from EmptyCart, so cart lines left by other tests cannot leak in. Creating an order takes
 * its goods out of the cart, so a test refills the cart before each later order. Notify builds a
 * signed payment callback the way WeChat would post it, and it is the only step that turns a
 * pending order or recharge into a paid one.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Api.Tests
{
    /// <summary>B23-B31 (cart, orders, WeChat pay, delivery notes, recharge, WeChat identity) on tests/seed/b2b_order.sql</summary>
    public class B2bOrderTests
    {
        /// <summary>
        /// Route paths of the value-card and WeChat-user services, used only by the recharge and
        /// identity tests.
        /// </summary>
        const string Card = "b2b/mina/value_card", WxUser = "b2b/mina/wxuser";

        /// <summary>
        /// Passes only when errId is "200". The whole reply is the assertion message, so a failure
        /// shows the server's errMsg. The reply is returned so a call can be chained to read
        /// fields.
        /// </summary>
        static JObject Ok(JObject r) { Assert.True((string)r["errId"] == "200", r.ToString()); return r; }
        /// <summary>
        /// The opposite of Ok: any errId other than "200" passes, and errMsg is returned so the
        /// caller can compare it with the exact expected text.
        /// </summary>
        static string Err(JObject r) { Assert.NotEqual("200", (string)r["errId"]); return (string)r["errMsg"]; }
        static JToken Datas(JObject r) => Ok(r)["datas"];
        /// <summary>
        /// Single throws when no row or more than one row carries ord_id, so a missing or
        /// duplicated order fails the test.
        /// </summary>
        static JToken Of(JToken rows, string ord_id) => rows.Single(r => (string)r["ord_id"] == ord_id);
        static IEnumerable<string> Col(JToken rows, string name) => rows.Select(r => (string)r[name]);
        /// <summary>
        /// Takes the first row and throws when the query returns none. Callers therefore only query
        /// rows they expect to exist.
        /// </summary>
        static DataRow Row(string sql) => Client.Sql(sql).Rows[0];
        static object Val(string sql) => Row(sql)[0];
        /// <summary>
        /// The key is pasted into the SQL text. Only the literal keys take_fee and peisong_amt are
        /// passed in this file.
        /// </summary>
        static decimal Config(string key) => Convert.ToDecimal(Val("select cvalue from merchant_config where ckey = '" + key + "'"));
        /// <summary>
        /// Adds kk_cash over the detail rows of every fee sheet whose old_no is the given order or
        /// flow number. This is the amount credited once a payment notify is accepted.
        /// </summary>
        static object Paid(string old_no) => Val("select sum(d.kk_cash) from rp_t_supcust_fy_master m inner join rp_t_supcust_fy_detail d on d.sheet_no = m.sheet_no where m.old_no = '" + old_no + "'");
        /// <summary>
        /// Same yyyy-MM-dd form the list routes take as date1 and date2.
        /// </summary>
        static string Today => DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// The password and open_id are derived from the card. For "C001" that gives vip_pass
        /// "c001pass" and open_id "oC001openid", which is the same open_id WxPay sends. The
        /// returned token is stored on the client.
        /// </summary>
        static Client Login(string card = "C001")
        {
            var c = new Client();
            c.Token = (string)Ok(c.Get("b2b/mina/oper", "login", new { card_id = card, vip_pass = card.ToLower() + "pass", open_id = "o" + card + "openid" }))["token"];
            return c;
        }

        static JObject O(Client c, string t, object a = null) => c.Get("b2b/mina/order", t, a);
        static JObject K(Client c, string t, object a = null) => c.Get("b2b/mina/shopcart", t, a);
        static JObject OP(Client c, string t, object a) => c.Post("b2b/mina/order", t, a);
        static JObject KP(Client c, string t, object a) => c.Post("b2b/mina/shopcart", t, a);
        /// <summary>
        /// Builds { json: { datas: [ { goods_id, num } ] } }. For example, Lines(("C0001", 2))
        /// gives one entry with goods_id C0001 and num 2. The list routes take "num" where the
        /// single-line routes take qty.
        /// </summary>
        static object Lines(params (string, int)[] l) => new { json = new { datas = l.Select(x => new { goods_id = x.Item1, num = x.Item2 }) } };
        /// <summary>
        /// Keys the cart by goods_id. ToDictionary throws on a repeated goods_id, so a cart holding
        /// the same goods twice also fails.
        /// </summary>
        static Dictionary<string, JToken> CartOf(Client c) => Datas(K(c, "get_all")).ToDictionary(r => (string)r["goods_id"]);
        static void Add(Client c, string goods_id, decimal qty) => Ok(K(c, "add", new { goods_id, qty }));

        /// <summary>
        /// Logs in as C001 and deletes every current cart line, so each test starts from an empty
        /// cart whatever earlier tests left behind.
        /// </summary>
        static Client EmptyCart()
        {
            var c = Login();
            foreach (var r in CartOf(c).Values) Ok(K(c, "delete", new { shopcart_id = (string)r["shopcart_id"] }));
            return c;
        }

        /// <summary>
        /// Orders the comma-separated goods ids from the cart for customer C001 at address 3001
        /// with salesman CS01. pay_type defaults to "1" and distribution_type "0" to delivery, so
        /// only what a test varies is passed.
        /// </summary>
        static JObject Create(Client c, string goods, string pay_type = "1", string distribution_type = "0", string reach_time = "", string cus_remark = "")
            => O(c, "create", new { goods_ids = goods, ads_id = 3001, pay_type, distribution_type, cus_no = "C001", salesman_id = "CS01", reach_time, cus_remark });

        /// <summary>
        /// t picks the payment route (create_by_wxpay or pre_create_wxpay). The open_id is the one
        /// Login derives for C001.
        /// </summary>
        static JObject WxPay(Client c, string t, string goods)
            => O(c, t, new { open_id = "oC001openid", goods_ids = goods, ads_id = 3001, distribution_type = "0", cus_no = "C001", salesman_id = "CS01" });

        /// <summary>
        /// In these tests, "0" means unpaid, "2" comes after a failed notify or a cancel, and "1"
        /// comes after a correctly signed success notify.
        /// </summary>
        static string Build(Client c, string ord_id) => (string)Ok(O(c, "get_build_status", new { ord_id }))["build_status"];

        static List<string> MenuOrders(Client c) => Col(Datas(O(c, "get_cg_order_list", new { date1 = Today, date2 = Today })), "ord_id").ToList();

        /// <summary>
        /// Takes a snapshot of today's purchase orders, creates one from menu booking CM0001, and
        /// returns the one id that is new. Single fails when no new id or more than one new id
        /// appears.
        /// </summary>
        static string MenuOrder(Client c, string pay_type)
        {
            var before = MenuOrders(c);
            Ok(O(c, "create_by_menu", new { sheet_nos = "CM0001", ads_id = 3001, pay_type, cus_remark = "" }));
            return MenuOrders(c).Except(before).Single();
        }

        /// <summary>
        /// Lowercase hex digest of the UTF-8 bytes. It serves both the MD5 payment sign and the
        /// SHA1 JS-SDK signature.
        /// </summary>
        static string Hex(HashAlgorithm h, string s) => string.Concat(h.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

        /// <summary>WeChat Pay's notify of out_trade_no as WeChat posts it, signed with the merchant key</summary>
        static JObject Notify(string out_trade_no, string result_code = "SUCCESS", string key = "0123456789abcdefghijklmnopqrstuv")
        {
            // Ordinal sorting puts the fields in byte order of their keys, which is the order the
            // sign string must use. sign itself is added only after the string is built, so it is
            // not part of what is signed.
            var f = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["appid"] = "wx_b2b_app", ["mch_id"] = "1230000109", ["nonce_str"] = "5K8264ILTKCH16CQ", ["out_trade_no"] = out_trade_no,
                ["result_code"] = result_code, ["return_code"] = "SUCCESS", ["total_fee"] = "100", ["transaction_id"] = "4200" + out_trade_no,
            };
            // The sign is "k1=v1&k2=v2&...&key=<key>" hashed with MD5 and uppercased. A wrong key
            // yields a sign the server must refuse.
            f["sign"] = Hex(MD5.Create(), string.Join("&", f.Select(kv => kv.Key + "=" + kv.Value)) + "&key=" + key).ToUpper();
            // Each field goes in as a CDATA element inside <xml>. total_fee stays "100" whatever
            // the order's amount, and the tests check the credited amount against the order, not
            // this field.
            string xml = "<xml>" + string.Concat(f.Select(kv => $"<{kv.Key}><![CDATA[{kv.Value}]]></{kv.Key}>")) + "</xml>";
            // Posted from a fresh client that never logged in.
            return new Client().Send(new HttpRequestMessage(HttpMethod.Post, Client.Url("b2b/mina/paynotify", "check")) { Content = new StringContent(xml, Encoding.UTF8, "text/xml") });
        }

        // B23 cart

        [Fact]
        public void Cart_adds_at_the_customers_price_scans_and_keeps_remarks()
        {
            var c = EmptyCart();
            Add(c, "C0001", 10);
            Add(c, "C0003", 2);
            Add(c, "C0001", 12); // a second add sets the quantity
            // Unlike add, scanning the same barcode twice adds up: 4 + 4 gives C0002 a qty of 8.
            Ok(K(c, "scan_add", new { goods_no = "6920000000028", qty = 4 }));
            Ok(K(c, "scan_add", new { goods_no = "6920000000028", qty = 4 }));
            // An unknown barcode is refused, and the cart is unchanged.
            Assert.Equal("该商品不存在！", Err(K(c, "scan_add", new { goods_no = "6920000009999", qty = 1 })));
            var cart = CartOf(c);
            // C0003 at 2 x 55 gives 110. C0002 at 8 x 2.8 gives 22.4. C0001 holds 12 because the
            // second add replaced the 10.
            Assert.Equal(new[] { 12m, 110m, 8m, 22.4m }, new[] { (decimal)cart["C0001"]["qty"], (decimal)cart["C0003"]["amount"], (decimal)cart["C0002"]["qty"], (decimal)cart["C0002"]["amount"] });
            Ok(K(c, "add_remark", new { shopcart_id = (string)cart["C0001"]["shopcart_id"], remark = "切丝" }));
            Assert.Equal("切丝", (string)Datas(K(c, "get_all_list")).Single(r => (string)r["goods_id"] == "C0001")["remark"]);
            // Only the requested goods come back. They are sorted before comparing, so the reply's
            // order does not matter.
            Assert.Equal(new[] { "C0001", "C0003" }, Col(Datas(K(c, "get_choose_goods", new { goods_ids = "C0001,C0003" })), "goods_id").OrderBy(x => x));
            Ok(K(c, "delete", new { shopcart_id = (string)cart["C0003"]["shopcart_id"] }));
            // Deleting the C0003 line leaves the other two.
            Assert.Equal(new[] { "C0001", "C0002" }, CartOf(c).Keys.OrderBy(x => x));
        }

        [Fact]
        public void Cart_steps_by_one_and_merges_or_replaces_by_lists()
        {
            var c = EmptyCart();
            // From no line, the first step creates the line at qty 1.
            Assert.Equal(1m, (decimal)Ok(K(c, "add_qty_one", new { goods_id = "C0002" }))["qty"]);
            Assert.Equal(2m, (decimal)Ok(K(c, "add_qty_one", new { goods_id = "C0002" }))["qty"]);
            Assert.Equal(1m, (decimal)Ok(K(c, "delete_qty_one", new { goods_id = "C0002" }))["qty"]);
            // The line stays at qty 0 after stepping down, and a further step down is refused.
            Assert.Equal(0m, (decimal)Ok(K(c, "delete_qty_one", new { goods_id = "C0002" }))["qty"]);
            Assert.Equal("该商品已失效！", Err(K(c, "delete_qty_one", new { goods_id = "C0002" })));
            // add_qty_list adds to existing quantities: C0001 goes 2 + 1 = 3, which is asserted as
            // 13.5 below.
            Ok(KP(c, "add_qty_list", Lines(("C0001", 2), ("C0002", 3))));
            Ok(KP(c, "add_qty_list", Lines(("C0001", 1))));
            Assert.Equal(13.5m, (decimal)CartOf(c)["C0001"]["amount"]); // merged: 3 x 4.5
            // add_car_qty_list sets the listed goods instead of adding. C0001 becomes 6 and C0003
            // becomes 1 (55). C0002 is not listed, so it keeps its 3.
            Ok(KP(c, "add_car_qty_list", Lines(("C0001", 6), ("C0003", 1))));
            var cart = CartOf(c);
            Assert.Equal(new[] { 6m, 55m, 3m }, new[] { (decimal)cart["C0001"]["qty"], (decimal)cart["C0003"]["amount"], (decimal)cart["C0002"]["qty"] });
        }

        // B24 order from the cart

        [Fact]
        public void Order_from_the_cart_makes_the_erp_sale_order_and_receivable()
        {
            var c = EmptyCart();
            Add(c, "C0001", 6);
            Add(c, "C0002", 3);
            Ok(K(c, "add_remark", new { shopcart_id = (string)CartOf(c)["C0001"]["shopcart_id"], remark = "切丝" }));
            DateTime reach = DateTime.Today.AddDays(1);
            // pay_type "0", with a reach date of tomorrow and a customer remark that must reach
            // the ERP order.
            string ord_id = (string)Ok(Create(c, "C0001,C0002", "0", reach_time: reach.ToString("yyyy-MM-dd"), cus_remark: "早送"))["ord_id"];
            // The select's column order fixes ItemArray, and ord[4] is the ERP sheet_no used
            // below.
            var ord = Row($"select amount, take_fee, status, branch_no, sheet_no from tr_order where ord_id = '{ord_id}'");
            // 35.4 = 6 x 4.5 + 3 x 2.8 = 27 + 8.4. Status "1" is expected because orders pass
            // without manual audit in this setup.
            Assert.Equal(new object[] { 35.4m, Config("take_fee"), "1", "0003" }, ord.ItemArray.Take(4)); // below peisong_amt; autopass; C001's branch
            var s = Row($"select * from co_t_order_main where sheet_no = '{ord[4]}'");
            // Shows where the web order lands in the ERP header: the remark in memo, ord_id in
            // other1, and the reach date in valid_date.
            Assert.Equal(new object[] { "S", "C001", "0003", 35.4m, "早送", ord_id, reach }, new[] { s["trans_no"], s["sup_no"], s["branch_no"], s["total_amount"], s["memo"], s["other1"], ((DateTime)s["valid_date"]).Date });
            var lines = Client.Sql($"select item_no, order_qnty, sub_amount, other1 from co_t_order_child where sheet_no = '{ord[4]}' order by sheet_sort");
            // Each line is formatted as item|qty|amount|remark. C0002 has no remark, hence its
            // trailing "|".
            Assert.Equal("C0001|6|27|切丝;C0002|3|8.4|", string.Join(";", lines.Rows.Cast<DataRow>().Select(r => $"{r[0]}|{(decimal)r[1]:0.##}|{(decimal)r[2]:0.##}|{r[3]}")));
            // The receivable raised for the sale order is approved with today's date.
            var fee = Row($"select approve_flag, approve_date from rp_t_supcust_fy_master where old_no = '{ord[4]}'");
            Assert.Equal(new object[] { "1", DateTime.Today }, new[] { fee[0], ((DateTime)fee[1]).Date });
            // The order took both lines out of the cart, so ordering the same ids again is
            // refused.
            Assert.Equal("请先选择商品", Err(Create(c, "C0001,C0002")));
        }

        [Fact]
        public void Orders_are_refused_outside_the_shop_hours()
        {
            var c = EmptyCart();
            Add(c, "C0001", 1);
            string end = (string)Val("select cvalue from merchant_config where ckey = 'end_time'");
            // Sets the closing time to 00:00 so any current time is outside shop hours. The
            // finally block puts the saved value back even when an assertion throws, so other
            // tests can still order.
            Client.Sql("update merchant_config set cvalue = '00:00' where ckey = 'end_time'");
            try
            {
                Assert.StartsWith("已停止下单!<br>下单时间 ", Err(Create(c, "C0001")));
                Assert.EndsWith("至00:00", Err(O(c, "create_by_menu", new { sheet_nos = "CM0001", ads_id = 3001, pay_type = "1" })));
            }
            finally { Client.Sql("update merchant_config set cvalue = '" + end + "' where ckey = 'end_time'"); }
            // With the old closing time back, the same cart line orders fine.
            Ok(Create(c, "C0001"));
        }

        [Fact]
        public void Delivery_fee_only_below_peisong_amt()
        {
            var c = EmptyCart();
            // Enough C0003 to reach peisong_amt. For example, a threshold of 100 gives Ceiling(100
            // / 55) = 2, which is 110 of goods.
            Add(c, "C0003", Math.Ceiling(Config("peisong_amt") / 55));
            string big = (string)Ok(Create(c, "C0003"))["ord_id"];
            // Each Create empties the ordered lines, so C0001 is added again before every order.
            Add(c, "C0001", 1);
            string small = (string)Ok(Create(c, "C0001"))["ord_id"];
            Add(c, "C0001", 1);
            string pickup = (string)Ok(Create(c, "C0001", distribution_type: "1"))["ord_id"];
            Assert.Equal(0m, Val($"select take_fee from tr_order where ord_id = '{big}'"));
            Assert.Equal(Config("take_fee"), Val($"select take_fee from tr_order where ord_id = '{small}'"));
            // Pickup orders carry no delivery fee and get a six-digit pickup code.
            var p = Row($"select take_fee, to_the_code from tr_order where ord_id = '{pickup}'");
            Assert.Equal(0m, p[0]);
            Assert.Matches("^[0-9]{6}$", (string)p[1]);
        }

        [Fact]
        public void Recently_bought_classes_come_from_the_ten_newest_orders()
        {
            var c = EmptyCart();
            Add(c, "C0003", 1);
            Ok(Create(c, "C0003"));
            // The later orders are strictly newer, so the C0003 order drops out of the ten newest
            // and only C0001's class "C1" is expected.
            System.Threading.Thread.Sleep(1100); // a later create_time for the ten below
            for (int i = 0; i < 10; i++)
            {
                Add(c, "C0001", 1);
                Ok(Create(c, "C0001"));
            }
            Assert.Equal(new[] { "C1" }, Col(Datas(c.Get("b2b/mina/goods_cls", "get_recently_cls", new { cus_no = "C001" })), "cls_no"));
        }

        // B25 WeChat pay

        [Fact]
        public void Wxpay_order_is_paid_only_by_a_notify_signed_with_the_key()
        {
            var c = EmptyCart();
            Add(c, "C0001", 4);
            Add(c, "C0002", 2);
            // Only C0001 is ordered here. C0002 stays in the cart for the pre-create below.
            var r = Ok(WxPay(c, "create_by_wxpay", "C0001"));
            string ord_id = (string)r["ord_id"];
            var task = Client.OutsideGet("/wxsvr/wx_pay?t=get_task&task_no=" + (string)r["task_no"]);
            // total_fee is in fen: 4 x 4.5 = 18 of goods plus the delivery fee, times 100.
            Assert.Equal(new[] { ord_id, ((18 + Config("take_fee")) * 100).ToString("0") }, new[] { (string)task["out_trade_no"], (string)task["total_fee"] });
            Assert.Equal("0", Build(c, ord_id)); // unpaid until WeChat's callback
            var qr = Ok(WxPay(c, "pre_create_wxpay", "C0002"));
            // 2 x 2.8 = 5.6 plus the delivery fee, written with two decimals.
            Assert.Equal((5.6m + Config("take_fee")).ToString("F2"), (string)qr["amt"]);
            Assert.NotEqual("", (string)qr["qrcode_url"]);
            // The callback itself is accepted, but the order is marked failed (build status "2"),
            // not paid.
            Ok(Notify((string)qr["ord_id"], "FAIL")); // a failed payment
            Assert.Equal("2", Build(c, (string)qr["ord_id"]));
            Ok(O(c, "cancel_wxpay", new { ord_id }));
            Assert.Equal("2", Build(c, ord_id));
            // A sign made with another key is refused, and the status stays as the cancel left it.
            Assert.Equal("签名验证失败", Err(Notify(ord_id, "SUCCESS", "notthemerchantkey")));
            Assert.Equal("2", Build(c, ord_id));
            // Only a correctly signed success notify marks the order paid, even after a cancel.
            Assert.Equal("SUCCESS", (string)Ok(Notify(ord_id))["return_code"]);
            Assert.Equal("1", Build(c, ord_id));
            // The credit is the 18 of goods, without the delivery fee.
            Assert.Equal(18m, Paid(ord_id));
            // A second success notify for the same order is refused, so payment is credited once.
            Assert.Equal("该订单已确认支付", Err(Notify(ord_id)));
            // Seeded order C0000000001 was not paid online, so it cannot be cancelled as a WeChat
            // payment.
            Assert.Equal("该订单不属于在线支付", Err(O(c, "cancel_wxpay", new { ord_id = "C0000000001" })));
            Assert.Equal("不存在订单", Err(Notify("CNONE")));
        }

        // B26 orders from menu bookings

        [Fact]
        public void Menu_booking_order_is_changed_and_deleted()
        {
            var c = Login();
            string ord_id = MenuOrder(c, "1");
            var ord = Row($"select enable_amount, reach_time, take_fee, open_type from tr_order where ord_id = '{ord_id}'");
            // 2 x 4.5 + 3 x 2.8 = 17.4, plus the delivery fee. open_type "1" marks the order as
            // coming from a menu booking.
            Assert.Equal(new object[] { 17.4m, "2026-12-20", Config("take_fee"), "1" }, ord.ItemArray); // 2 x 4.5 + 3 x 2.8
            // Only C0003's qty varies, which lets one body test both a normal change and one over
            // the credit limit.
            object Upd(int qty) => new { ord_id, supcust_no = "C001", use_date1 = "2026-12-21", sname = "王二", mobile = "13920000009",
                json = new { datas = new[] { new { goods_id = "C0003", qty, price = 55m }, new { goods_id = "C0001", qty = 1, price = 4.5m } } } };
            Ok(OP(c, "upd_order", Upd(2)));
            var row = Of(Datas(O(c, "get_cg_order_list", new { date1 = Today, date2 = Today })), ord_id);
            // 2 x 55 + 1 x 4.5 = 114.5. The contact name and the use date replace the old ones.
            Assert.Equal(new object[] { "王二", 114.5m, "2026-12-21" }, new object[] { (string)row["sname"], (decimal)row["enable_amount"], (string)row["reach_time"] });
            Assert.Equal(new[] { 110m, 4.5m }, Ok(O(c, "get_order", new { ord_id }))["lines"].Select(l => (decimal)l["amount"])); // the old lines are gone
            // 1000 x 55 exceeds the customer's credit, so the change is refused.
            Assert.Equal("信用余额不足", Err(OP(c, "upd_order", Upd(1000))));
            Ok(O(c, "del_order", new { ord_id }));
            Assert.DoesNotContain(ord_id, MenuOrders(c));
            // Deleting again is refused with an error.
            Assert.Equal("订单已审核", Err(O(c, "del_order", new { ord_id })));
        }

        // B27 order tracking

        [Fact]
        public void Orders_are_tracked_by_customer_group_salesman_and_code()
        {
            var c = Login();
            // day_num limits the lists to recent orders, and keyword filters them.
            var D1 = new { keyword = "", day_num = 1 };
            var open = Col(Datas(O(c, "get_order_list", D1)), "ord_id").ToList();
            Assert.Contains("C0000000004", open);
            Assert.DoesNotContain("C0000000001", open); // delivered
            Assert.Equal(new[] { "C0000000004" }, Col(Datas(O(c, "get_order_list", new { keyword = "C0000000004", day_num = 1 })), "ord_id"));
            Assert.Equal("已送出", (string)Of(Datas(O(c, "get_order_list_complete", new { keyword = "", day_num = 5 })), "C0000000001")["status"]);
            Assert.Equal("城西食堂", (string)Of(Datas(O(c, "get_group_order_list", D1)), "C0000000003")["sup_name"]);
            // Customer C003 has no head-office rights, so the group order list is refused.
            Assert.Equal("无总部权限", Err(O(Login("C003"), "get_group_order_list", D1)));
            var mine = Of(Datas(O(c, "get_salesman_order_list", new { salesman_id = "CS01", keyword = "李西" })), "C0000000003");
            Assert.Equal(new[] { "已付款", "待发货" }, new[] { (string)mine["pay_status"], (string)mine["status"] });
            // The same keyword finds nothing for another salesman.
            Assert.Empty(Datas(O(c, "get_salesman_order_list", new { salesman_id = "CS02", keyword = "李西" })));
            var o = Ok(O(c, "get_order", new { ord_id = "C0000000001" }));
            Assert.Equal(new[] { "100.0000", "C001" }, new[] { (string)o["amount"], (string)o["supcust_no"] });
            Assert.Equal(new[] { "大白菜", "牛腱肉" }, Col(o["lines"], "goods_name"));
            // The message route answers from a client that never logged in.
            Assert.Equal(2, Ok(new Client().Get("b2b/mina/send_message", "get_order", new { ord_id = "C0000000001" }))["lines"].Count());
            Assert.Equal("654321", (string)Of(Datas(O(c, "get_to_the_code")), "C0000000004")["to_the_code"]);
        }

        // B28 cancel, change, re-order

        [Fact]
        public void Cancel_of_a_paid_or_taken_order_is_refused()
        {
            var c = EmptyCart();
            string ord_id = MenuOrder(c, "0");
            // This menu order was made with pay_type "0" and is treated as paid, so a plain cancel
            // is refused until the payment is cancelled.
            Assert.Equal("订单已支付，无法取消", Err(O(c, "cancel_order", new { ord_id })));
            Ok(O(c, "cancel_wxpay", new { ord_id }));
            Ok(O(c, "cancel_order", new { ord_id }));
            var cart = CartOf(c);
            // Cancelling puts the order's lines back in the cart at their quantities (2 and 3) and
            // deletes the order items.
            Assert.Equal(new[] { 2m, 3m }, new[] { (decimal)cart["C0001"]["qty"], (decimal)cart["C0002"]["qty"] });
            Assert.Equal(0, Val($"select count(*) from tr_order_item where ord_id = '{ord_id}'"));
            // An order the merchant has already accepted cannot be cancelled.
            Assert.Equal("商家已接单，无法取消", Err(O(c, "cancel_order", new { ord_id = "C0000000004" })));
        }

        [Fact]
        public void Modify_and_reorder_refill_the_cart()
        {
            var c = EmptyCart();
            string ord_id = MenuOrder(c, "1");
            Add(c, "C0003", 1);
            // modify_order replaces the cart with the order's lines, so the C0003 added just
            // before is gone.
            Ok(K(c, "modify_order", new { ord_id }));
            var cart = CartOf(c);
            Assert.Equal(new[] { "C0001", "C0002" }, cart.Keys.OrderBy(x => x));
            Assert.Equal(8.4m, (decimal)cart["C0002"]["amount"]);
            // The order is set to status "2", and modifying it again is refused because it is no
            // longer unaudited.
            Assert.Equal("2", Val($"select status from tr_order where ord_id = '{ord_id}'"));
            Assert.Equal("未审核订单才能修改", Err(K(c, "modify_order", new { ord_id })));
            Ok(K(c, "add_order", new { ord_id = "C0000000001" })); // its C0003 is not shown in the mall
            cart = CartOf(c);
            Assert.Equal(new[] { "C0001" }, cart.Keys);
            // Re-ordering puts C0001 back in the cart at its qty of 10.
            Assert.Equal(10m, (decimal)cart["C0001"]["qty"]);
        }

        // B29 delivery notes, returns

        [Fact]
        public void Delivery_notes_are_listed_and_received_once()
        {
            var c = Login();
            object Jan(string keyword) => new { date1 = "2026-01-01", date2 = "2026-01-31", keyword };
            // Delivery notes come back newest sheet first.
            Assert.Equal(new[] { "CSS0002", "CSS0001" }, Col(Datas(O(c, "get_so_sheet_list", Jan(""))), "sheet_no"));
            var detail = Ok(O(c, "get_so_sheet_detail", new { sheet_no = "CSS0001" }));
            Assert.Equal("城东饭店", (string)detail["datas"][0]["sup_name"]);
            Assert.Equal(new[] { 45m, 55m }, detail["lines"].Select(r => (decimal)r["sale_money"]));
            Ok(O(c, "receive_so_sheet", new { sheet_no = "CSS0002", remark = "已收" }));
            // Receiving marks the note as status "1" and sets the linked order's send_status to
            // "2".
            Assert.Equal("1", (string)Datas(O(c, "get_so_sheet_list", Jan("0002"))).Single()["status"]);
            Assert.Equal("2", Val("select send_status from tr_order where ord_id = 'C0000000002'"));
            // A second receipt of the same note is refused.
            Assert.Equal("出库单已确认收货", Err(O(c, "receive_so_sheet", new { sheet_no = "CSS0002", remark = "" })));
        }

        [Fact]
        public void Returns_are_asked_once_and_listed()
        {
            var c = Login();
            var items = new[] { new { goods_id = "C0001", qty = 2, price = 4.5, SO_detail_uuid = "CU0001" }, new { goods_id = "C0003", qty = 1, price = 55.0, SO_detail_uuid = "CU0002" } };
            Ok(OP(c, "refund_order", new { origin_sheet_no = "CSS0001", cus_remark = "不新鲜", img_urls = "r1.jpg,r2.jpg", items }));
            var r = Row("select amount, is_refund, cus_no, img_urls, status from tr_order where origin_sheet_no = 'CSS0001'");
            // 2 x 4.5 + 1 x 55 = 64. The return request is stored as an order with is_refund "1"
            // and status "0".
            Assert.Equal(new object[] { 64m, "1", "C001", "r1.jpg,r2.jpg", "0" }, r.ItemArray);
            // A second return request against the same delivery note is refused.
            Assert.Equal("此单已申请退货，请耐心等待商家处理", Err(OP(c, "refund_order", new { origin_sheet_no = "CSS0001", items })));
            // A return with no lines is refused.
            Assert.Equal("没有退货明细，必须要有退货明细才能退货！", Err(OP(c, "refund_order", new { origin_sheet_no = "CSS0002", items = new object[0] })));
            object Ri(string date2) => new { date1 = "2026-01-01", date2, keyword = "" };
            Assert.Equal(new[] { "CRI0001" }, Col(Datas(O(c, "get_ri_sheet_list", Ri("2026-01-31"))), "sheet_no"));
            // Widening date2 brings in the later return sheet, listed first.
            Assert.Equal(new[] { "CRI0002", "CRI0001" }, Col(Datas(O(c, "get_ri_sheet_list", Ri("2026-02-28"))), "sheet_no"));
            Assert.Equal(new[] { "大白菜", "土豆" }, Col(Ok(O(c, "get_ri_sheet_detail", new { sheet_no = "CRI0001" }))["lines"], "item_name"));
        }

        // B30 value card recharge

        [Fact]
        public void Recharge_is_credited_by_the_notify()
        {
            var c = new Client();
            var r = Ok(c.Get(Card, "recharge", new { open_id = "oC002openid", amount = 100, cus_no = "C002" }));
            string flow_no = (string)r["flow_no"], status = $"select status from tb_recharge_flow where flow_no = '{flow_no}'";
            var task = Client.OutsideGet("/wxsvr/wx_pay?t=get_task&task_no=" + (string)r["task_no"]);
            // amount 100 becomes total_fee 10000 in fen, and the task starts at status "0".
            Assert.Equal(new[] { "0", flow_no, "10000" }, new[] { (string)task["status"], (string)task["out_trade_no"], (string)task["total_fee"] });
            Ok(c.Get(Card, "recharge_success", new { flow_no }));
            // The client's own success call does not credit. Only the notify does.
            Assert.Equal("0", Val(status));
            Ok(Notify(flow_no));
            // A repeated notify still answers success, but the status and the sum below show a
            // single credit.
            Ok(Notify(flow_no)); // a repeated notify credits once
            Assert.Equal("1", Val(status));
            Assert.Equal(100m, Paid(flow_no));
            // Also accepted after the notify, with the status read back as "0"; an unknown flow
            // number is refused.
            Ok(c.Get(Card, "recharge_fail", new { flow_no }));
            Assert.Equal("0", Val(status));
            Assert.Equal("非法支付流水编号！", Err(c.Get(Card, "recharge_fail", new { flow_no = "CNONE" })));
        }

        [Fact]
        public void Recharge_bonus_is_the_best_tier_until_a_first_paid_one()
        {
            var c = new Client();
            string Recharge(string cus_no, int amount) => (string)Ok(c.Get(Card, "recharge", new { open_id = "o" + cus_no, amount, cus_no }))["flow_no"];
            // Creates a recharge and reads the bonus chosen for it.
            object Bonus(string cus_no, int amount) => Val($"select give_amount from tb_recharge_flow where flow_no = '{Recharge(cus_no, amount)}'");
            Assert.Equal(8888m, Bonus("C001", 50000));
            // 40000 gets the 6666 tier, skipping tiers that are stopped or expired.
            Assert.Equal(6666m, Bonus("C001", 40000)); // not the stopped or expired tiers
            Assert.Equal(0m, Bonus("C001", 100));
            // The ticks make a customer number with no earlier paid recharge, so it still
            // qualifies for a bonus.
            string cus = "C9" + DateTime.Now.Ticks % 100000000, paid = Recharge(cus, 30000);
            Ok(Notify(paid));
            var sheets = Client.Sql($"select d.kk_cash from rp_t_supcust_fy_master m inner join rp_t_supcust_fy_detail d on d.sheet_no = m.sheet_no where m.old_no = '{paid}' order by m.sheet_no");
            // A paid recharge writes two fee sheets: the 30000 paid and the 6666 bonus, in
            // sheet_no order.
            Assert.Equal(new[] { 30000m, 6666m }, sheets.Rows.Cast<DataRow>().Select(x => (decimal)x[0]));
            // After one paid recharge, the same customer gets no bonus even at the top tier.
            Assert.Equal(0m, Bonus(cus, 50000));
        }

        // B31 WeChat identity, JS-SDK

        [Fact]
        public void Wechat_user_scanning_a_task_is_read_and_kept()
        {
            var c = new Client();
            JObject U(string t, object a = null) => c.Get(WxUser, t, a);
            var task = Ok(U("create_task"));
            Assert.Equal("wx_b2b_mp", (string)task["appid"]);
            // A normal scan task and a shop scan task, plus a fresh openid, so the scan is new
            // each run.
            string task_no = (string)task["task_no"], openid = "oCscan" + DateTime.Now.Ticks, shop = (string)Ok(U("create_task_shop"))["task_no"];
            // Before any scan, both tasks report an empty open_id.
            Assert.Equal("", (string)Ok(U("get_wx_info", new { task_no }))["open_id"]);
            Assert.Equal("", (string)Ok(U("get_wx_shop_info", new { task_no = shop }))["open_id"]);
            // The nickname is URL-encoded UTF-8 and is read back decoded in the reply and in
            // wx_user.
            Client.OutsideGet($"/wxsvr/wx_user?t=scan&task_no={task_no}&openid={openid}&nickname=%E7%8E%8B%E4%B8%9C&headimgurl=http://img/c1.png");
            // The shop scan passes only the openid.
            Client.OutsideGet($"/wxsvr/wx_user?t=scan&task_no={shop}&openid={openid}");
            var u = Ok(U("get_wx_info", new { task_no }));
            Assert.Equal(new[] { openid, "王东", "http://img/c1.png" }, new[] { (string)u["open_id"], (string)u["wx_nick_name"], (string)u["wx_head_url"] });
            Assert.Equal("王东", Val($"select nickname from wx_user where openid = '{openid}'"));
            Assert.Equal("http://img/c1.png", (string)Ok(U("get_wx_info_by_open_id", new { open_id = openid }))["wx_head_url"]);
            Assert.Equal(openid, (string)Ok(U("get_wx_shop_info", new { task_no = shop }))["open_id"]);
        }

        [Fact]
        public void Openid_from_code_and_signed_jssdk_config()
        {
            var c = new Client();
            // A non-empty js_code yields an openid, and an empty one is refused.
            Assert.NotEqual("", (string)Ok(c.Get(WxUser, "GetOpenId", new { js_code = "CJSCODE0001" }))["open_id"]);
            Assert.Equal("微信用户信息获取失败", Err(c.Get(WxUser, "GetOpenId", new { js_code = "" })));
            string href = "http://127.0.0.1/shop/index.html?from=C001";
            var cfg = Ok(c.Get("b2b/mina/wxconfig", "get_wx_config", new { href }));
            string ticket = (string)Client.OutsideGet("/wxsvr/wx_app?t=get_ticket")["ticket"];
            // The signature is the SHA1 of jsapi_ticket, noncestr, timestamp and url, joined in
            // that alphabetical order with the exact page href, so any other url gives a different
            // signature.
            Assert.Equal(Hex(SHA1.Create(), $"jsapi_ticket={ticket}&noncestr={cfg["noncestr"]}&timestamp={cfg["timestamp"]}&url={href}"), (string)cfg["signature"]);
            Assert.Equal("wx_b2b_mp", (string)cfg["appid"]);
        }
    }
}
