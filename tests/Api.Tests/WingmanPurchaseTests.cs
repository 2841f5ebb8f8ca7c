/*
 * Drives the wingman mini-program purchasing routes over HTTP through Client and checks the JSON
 * replies, often against the database through Client.Sql. A test logs in with Login, which stores
 * the returned token on its Client for every later call, then calls the routes named by the
 * constants below. Ok demands errId "200" and returns the reply. Error demands a given errId and
 * returns errMsg for an exact comparison. The tests expect fixed operators, items, plans and
 * orders in the database, and many of them write to it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// wingman purchasing jobs W1-W9 (seed tests/seed/wingman_purchase.sql): purchasing operators W01 (supplier WS01),
    /// W04, W05, W06 (supplier WS02); items W0001-W0006 in classes W1 (W101, W102) and W2 (W201); the purchase plan
    /// WPH260101 (W0003 and W0004 appended); purchase orders WPO0001-WPO0004 and the batch trace of WBAT05.
    /// </summary>
    public class WingmanPurchaseTests
    {
        /// <summary>
        /// Client.Url joins each route with a t query naming the operation; none starts with "h5/",
        /// so all of them go to api.ashx.
        /// </summary>
        const string Oper = "wingman/mina/oper", Cg = "wingman/mina/cg_ass", NewCg = "wingman/mina/newcg_ass";
        const string Item = "wingman/mina/item", Shop = "wingman/mina/shop_ass", Bar = "wingman/mina/barcode";
        const string Setup = "wingman/mina/Setup", Wx = "wingman/mina/wxuser", Img = "wingman/mina/imgser";

        static JObject Ok(JObject r)
        {
            // The reply text is the failure message, so a refused call shows the server's errMsg.
            Assert.True((string)r["errId"] == "200", r.ToString());
            return r;
        }

        /// <summary>
        /// Defaults to "400"; callers pass "500" or "301" where the route answers with another id.
        /// </summary>
        static string Error(JObject r, string errId = "400")
        {
            Assert.Equal(errId, (string)r["errId"]);
            return (string)r["errMsg"];
        }

        /// <summary>
        /// Single also asserts that the value is unique among the rows; key is item_no by default
        /// and item_clsno for category sums.
        /// </summary>
        static JToken Row(JToken rows, string item_no, string key = "item_no") => rows.Single(x => (string)x[key] == item_no);

        static Client Login(string oper_id, string oper_pwd, string openid = "")
        {
            var c = new Client();
            // Ok runs before the token is taken, so a failed login stops the test with the reply
            // instead of leaving Token null.
            c.Token = (string)Ok(c.Get(Oper, "login", new { oper_id, oper_pwd, openid }))["token"];
            return c;
        }

        /// <summary>
        /// Serializes the arguments into one JSON array string for routes that take list or
        /// sheet_no as text, e.g. Json("WPO0001", "WPO0002") gives ["WPO0001","WPO0002"].
        /// </summary>
        static string Json(params object[] list) => JsonConvert.SerializeObject(list);

        /// <summary>
        /// Every quote goes to plan WPH260101 with the same unit, supplier name and order_qnty 10;
        /// only the item, name, price and cg_qty differ.
        /// </summary>
        static object Quote(string item_no, string item_name, decimal price, decimal cg_qty)
            => new { ph_sheet_no = "WPH260101", item_no, item_name, unit_no = "斤", sup_name = "王记", price, order_qnty = 10, cg_qty };

        /// <summary>
        /// Local date, used as both ends of a range so that it takes in the sheets made during the
        /// run.
        /// </summary>
        static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        // ---------------------------------------------------------------- W1 log in, rights, password

        [Fact]
        public void W1_openid_login_rights_token_from_code_and_password_change()
        {
            var c = new Client();
            // The code is turned into an open_id that the next login binds to W04;
            // GetTokenFromCode with the same code later finds W04 through it.
            string open_id = (string)Ok(c.Get(Wx, "GetOpenId", new { js_code = "wma-code-W04" }))["open_id"];
            Assert.Equal("自动登录失败", Error(c.Get(Wx, "GetTokenFromCode", new { js_code = "wma-code-none" })));

            // Logging in as W04L answers with oper_id W04, so that id form resolves to the same
            // operator.
            var login = Ok(c.Get(Oper, "login", new { oper_id = "W04L", oper_pwd = "w04pass", openid = open_id }));
            Assert.Equal("W04", (string)login["oper_id"]);
            // Assert.Equal compares the sequences in order, so 87003 must come before 87001.
            Assert.Equal(new[] { 87003, 87001 }, Ok(c.Get(Oper, "GetAuth", new { oper_id = "W01" }))["list"].Select(x => (int)x["func_id"]));

            var auto = Ok(c.Get(Wx, "GetTokenFromCode", new { js_code = "wma-code-W04" }));
            Assert.Equal("W04", (string)auto["oper_id"]);

            c.Token = (string)auto["token"];
            // The token from the code is enough to call cg_ass; a wrong old password is refused
            // and changes nothing, since the next call succeeds with the real one.
            Assert.Equal("旧密码有误", Error(c.Get(Cg, "ChangePassword", new { oldpass = "w04new", newpass = "x" })));
            Ok(c.Get(Cg, "ChangePassword", new { oldpass = "w04pass", newpass = "w04new" }));
            // Fresh Clients send no token, so these calls show the stored password itself changed:
            // the old one is refused and the new one accepted.
            Assert.Equal("密码不正确", Error(new Client().Get(Oper, "login", new { oper_id = "W04", oper_pwd = "w04pass", openid = open_id })));
            Ok(new Client().Get(Oper, "login", new { oper_id = "W04", oper_pwd = "w04new", openid = open_id }));
        }

        [Fact]
        public void Login_checks_password_forms_state_and_rights_and_finds_the_supplier_by_either_id()
        {
            var c = new Client();
            // W01's password in capitals is refused, so the comparison is case-sensitive.
            Assert.Equal("密码不正确", Error(c.Get(Oper, "login", new { oper_id = "W01", oper_pwd = "W01PASS", openid = "" })));
            Assert.Equal("用户不存在", Error(c.Get(Oper, "login", new { oper_id = "W99", oper_pwd = "x", openid = "" })));
            Assert.Equal("账号已被禁用", Error(c.Get(Oper, "login", new { oper_id = "W02", oper_pwd = "w02pass", openid = "" })));
            Assert.Equal("账号没有任何模块权限", Error(c.Get(Oper, "login", new { oper_id = "W03", oper_pwd = "w03pass", openid = "" })));
            Assert.Equal("W07", (string)Ok(c.Get(Oper, "login", new { oper_id = "W07", oper_pwd = "w07pass", openid = "" }))["oper_id"]);
            Assert.Equal("密码不正确", Error(c.Get(Oper, "login", new { oper_id = "W07", oper_pwd = "736793b6463a5b9ceeffa71a176701d9", openid = "" }))); // not the stored MD5 itself
            // Both id forms return the same supplier, WS01.
            foreach (var id in new[] { "W01", "W01L" })
                Assert.Equal("WS01", (string)Ok(c.Get(Oper, "login", new { oper_id = id, oper_pwd = "w01pass", openid = "" }))["supcust_no"]);
            // This Client never stored a token, so a cg_ass route answers 401.
            Assert.Equal("401", (string)c.Get(Cg, "ChangePassword", new { oldpass = "a", newpass = "b" })["errId"]);
        }

        // ---------------------------------------------------------------- W2 label size setup

        [Fact]
        public void W2_setup_insert_then_get_keeps_one_size_per_operator()
        {
            var c = new Client();
            Assert.Empty((JArray)Ok(c.Get(Setup, "get", new { oper_id = "W06" }))["data"]);
            Ok(c.Get(Setup, "insert", new { oper_id = "W06", bqSize = "40*30" }));
            Ok(c.Get(Setup, "insert", new { oper_id = "W05", bqSize = "50*30" }));
            Ok(c.Get(Setup, "insert", new { oper_id = "W06", bqSize = "60*40" }));
            // W06 was inserted twice; Single shows that the second size replaced the first rather
            // than adding a row, and W05's own row is left as it was.
            var rows = (JArray)Ok(c.Get(Setup, "get", new { oper_id = "W06" }))["data"];
            Assert.Equal("60*40", (string)rows.Single()["bqSize"]);
            Assert.Equal("50*30", (string)Ok(c.Get(Setup, "get", new { oper_id = "W05" }))["data"][0]["bqSize"]);
        }

        // ---------------------------------------------------------------- W3 plan overview

        [Fact]
        public void W3_plan_overview_sums_the_current_plan_by_category_and_lists_appended_lines()
        {
            var c = Login("W05", "w05pass");
            // the current plan only (not the older WPH251201), appended lines in; then the appended lines alone
            var cls = Ok(c.Get(Cg, "GetItemClsSum"))["data"];
            Assert.Equal(60m, (decimal)Row(cls, "W1", "item_clsno")["cg_num"]);
            Assert.Equal(12m, (decimal)Row(cls, "W2", "item_clsno")["cg_num"]);
            var appended = Ok(c.Get(Cg, "GetNewItemClsSum"))["data"];
            // The Where keeps only classes starting with W, so other rows in the same database do
            // not affect the check.
            Assert.Equal(new[] { "W2" }, appended.Select(x => (string)x["item_clsno"]).Where(x => x.StartsWith("W")));
            // The count comes back as a string and covers the two appended lines, W0003 and W0004.
            Assert.Equal("2", (string)Ok(c.Get(Cg, "GetNewItemSum"))["count"]);
            var lines = Ok(c.Get(Cg, "GetNewCGItemDetail", new { item_clsno = "W2" }))["data"];
            // Sorted before comparing, so the route's own order does not matter.
            Assert.Equal(new[] { "W0003", "W0004" }, lines.Select(x => (string)x["item_no"]).OrderBy(x => x));
            Assert.Equal(3m, (decimal)Row(lines, "W0003")["plan_cg_qty"]);
            Assert.Empty((JArray)Ok(c.Get(Cg, "GetNewCGItemDetail", new { item_clsno = "W1" }))["data"]);

            // quoted so far, by category and key
            var veg = Ok(c.Get(Cg, "GetYCGItem", new { item_clsno = "W1" }))["data"];
            Assert.Equal(new[] { "W0001", "W0002", "W0005", "W0006" }, veg.Select(x => (string)x["item_no"]).OrderBy(x => x));
            Assert.Equal(13m, (decimal)Row(veg, "W0002")["cg_qty"]);
            var fruit = Ok(c.Get(Cg, "GetYCGItem", new { item_clsno = "W2" }))["data"];
            Assert.Equal(new[] { "W0003", "W0004" }, fruit.Select(x => (string)x["item_no"]).OrderBy(x => x));
            Assert.Equal(8m, (decimal)Row(fruit, "W0003")["plan_qty"]);
            // The key is matched against item names, and only W0004's name contains it.
            Assert.Equal(new[] { "W0004" }, Ok(c.Get(Cg, "GetYCGItem", new { item_clsno = "W2", key = "砂糖" }))["data"].Select(x => (string)x["item_no"]));
            // A key taken from W0001's name matches nothing in W2.
            Assert.Empty((JArray)Ok(c.Get(Cg, "GetYCGItem", new { item_clsno = "W2", key = "菠菜" }))["data"]);

            var detail = Ok(c.Get(Cg, "GetYCGDetail", new { item_no = "W0002" }));
            // plan_qty comes back as text with two decimals.
            Assert.Equal("20.00", (string)detail["plan_qty"]);
            // The supplier names of W0002's quotes must come in this order.
            Assert.Equal(new[] { "看板员", "外来商" }, detail["data"].Select(x => (string)x["sup_name"]));
        }

        // ---------------------------------------------------------------- W4 quotes for plan items

        [Fact]
        public void W4_quote_is_added_found_and_modified_on_the_current_plan()
        {
            var c = Login("W01", "w01pass");
            // With no quote yet, W0001 shows its plan line: plan WPH260101 and order_qnty 10.
            var plan = Ok(c.Get(Cg, "GetCGItemInfo", new { item_no = "W0001" }))["data"][0];
            Assert.Equal("WPH260101", (string)plan["ph_sheet_no"]);
            Assert.Equal(10m, (decimal)plan["order_qnty"]);
            // flag "0" means W01 has not quoted W0001 yet.
            Assert.Equal("0", (string)Ok(c.Get(Cg, "ExistItem", new { item_no = "W0001" }))["flag"]);

            Ok(c.Get(Cg, "AddCGItem", Quote("W0001", "W菠菜", 2.4m, 9)));
            var exist = Ok(c.Get(Cg, "ExistItem", new { item_no = "W0001" }));
            Assert.Equal("1", (string)exist["flag"]);
            Assert.Equal("9.00", (string)exist["cg_qty"]);

            Ok(c.Get(Cg, "ModifyCGItem", new { item_no = "W0001", unit_no = "斤", sup_name = "王记二", price = 2.3, cg_qty = 11 }));
            // After the change, the info is W01's quote: the new supplier, an order_qnty equal to
            // the cg_qty sent (11) and price 2.3.
            var quote = Ok(c.Get(Cg, "GetCGItemInfo", new { item_no = "W0001" }))["data"][0];
            Assert.Equal("王记二", (string)quote["sup_name"]);
            Assert.Equal(11m, (decimal)quote["order_qnty"]);
            Assert.Equal(2.3m, (decimal)quote["price"]);

            Ok(c.Get(Cg, "AddCGItemMany", Quote("W0005", "W土豆", 1.4m, 12)));
            // Unlike AddCGItem, a second AddCGItemMany for the same item is accepted; the SQL sum,
            // 12 + 18 = 30, holds whether the server adds to one row or writes two.
            Ok(c.Get(Cg, "AddCGItemMany", Quote("W0005", "W土豆", 1.4m, 18)));
            Assert.Equal(30m, Convert.ToDecimal(Client.Sql("select sum(cg_qty) from co_t_cg_order_app_detail where sup_no = 'W01' and item_no = 'W0005' and ph_sheet_no = 'WPH260101'").Rows[0][0]));

            // W01 has no quote for W0006, so ModifyCGItem fails with 500.
            Assert.Equal("该商品信息未找到", Error(c.Get(Cg, "ModifyCGItem", new { item_no = "W0006", unit_no = "斤", sup_name = "王记", price = 2, cg_qty = 1 }), "500"));
        }

        [Fact]
        public void Duplicate_quote_and_duplicate_pre_purchase_line_are_refused()
        {
            var c = Login("W01", "w01pass");
            var quote = Quote("W0003", "W橙子", 58, 8);
            Ok(c.Get(Cg, "AddCGItem", quote));
            // The repeated quote is refused with 500 and a message naming the item.
            Assert.Equal("商品:[W橙子],已录入,无需重复录入", Error(c.Get(Cg, "AddCGItem", quote), "500"));

            var pre = new { item_no = "W0004", item_name = "W砂糖桔", unit_no = "箱", sup_name = "王记", price = 44, cg_qty = 1 };
            Ok(c.Post(Cg, "AddPreCGItem", pre));
            // The second pre-purchase line for W0004 is refused with 400, and the count below
            // proves that no second row was written under sup_no W01.
            Assert.Equal("单据已存在", Error(c.Post(Cg, "AddPreCGItem", pre)));
            Assert.Equal("1", Client.Sql("select count(*) from co_t_cg_order_app_detail where sup_no = 'W01' and item_no = 'W0004'").Rows[0][0].ToString());
        }

        // ---------------------------------------------------------------- W5 pre-purchase lines

        [Fact]
        public void W5_pre_purchase_lines_are_added_modified_and_summed()
        {
            var c = Login("W01", "w01pass");
            // Before W01 has any pre-purchase line for W0002, the info still returns a price of 3.
            var fallback = Ok(c.Get(Cg, "GetPreCGItemInfo", new { item_no = "W0002" }))["data"][0];
            Assert.Equal(3m, (decimal)fallback["price"]);
            Assert.Equal("0", (string)Ok(c.Get(Cg, "ExistPreItem", new { item_no = "W0002" }))["flag"]);

            Ok(c.Post(Cg, "AddPreCGItem", new { item_no = "W0002", item_name = "W生菜", unit_no = "斤", sup_name = "王记", price = 2.8, cg_qty = 6 }));
            Ok(c.Post(Cg, "AddPreCGItem", new { item_no = "W0003", item_name = "W橙子", unit_no = "箱", sup_name = "王记", price = 58, cg_qty = 2 }));
            // Changes the supplier, price and quantity of the line added above; ExistPreItem then
            // reports 7 as "7.00".
            Ok(c.Post(Cg, "ModifyPreCGItem", new { item_no = "W0002", unit_no = "斤", sup_name = "王记二", price = 2.6, cg_qty = 7 }));
            var exist = Ok(c.Get(Cg, "ExistPreItem", new { item_no = "W0002" }));
            Assert.Equal("1", (string)exist["flag"]);
            Assert.Equal("7.00", (string)exist["cg_qty"]);
            var line = Ok(c.Get(Cg, "GetPreCGItemInfo", new { item_no = "W0002" }))["data"][0];
            Assert.Equal(2.6m, (decimal)line["price"]);
            Assert.Equal(7m, (decimal)line["cg_qty"]);

            var sum = Ok(c.Get(Cg, "GetPreCGSum"))["data"];
            // W1 sums to 7, which uses W0002's modified quantity rather than 6 + 7.
            Assert.Equal(7m, (decimal)Row(sum, "W1", "item_clsno")["cg_num"]);
            Assert.Contains("W2", sum.Select(x => (string)x["item_clsno"]));
            // W0005 has no pre-purchase line, so the change fails with 500.
            Assert.Equal("该商品信息未找到", Error(c.Post(Cg, "ModifyPreCGItem", new { item_no = "W0005", unit_no = "斤", sup_name = "王记", price = 1, cg_qty = 1 }), "500"));
        }

        // ---------------------------------------------------------------- W6 pre-orders

        [Fact]
        public void W6_pre_orders_from_plan_lines_and_from_priced_lines()
        {
            var c = Login("W01", "w01pass");
            // Three plan lines for WS01; W0002 has ret_qty 0 and is missing from the detail read
            // later.
            Ok(c.Post(Cg, "CreatePreOrder", new
            {
                supcust_no = "WS01",
                list = Json(new { item_no = "W0001", real_qty = 10, ret_qty = 8, unit_no = "斤" }, new { item_no = "W0005", real_qty = 30, ret_qty = 25, unit_no = "斤" },
                    new { item_no = "W0002", real_qty = 5, ret_qty = 0, unit_no = "斤" })
            }));
            // Priced lines: 58 × 2 + 44 × 3 = 116 + 132 = 248, the total_amount the later sheet
            // carries.
            Ok(c.Post(NewCg, "NewPreOrder", new { list = Json(new { item_no = "W0003", price = 58, qty = 2, unit_no = "箱" }, new { item_no = "W0004", price = 44, qty = 3, unit_no = "箱" }) }));

            // trans_no 'Y' marks these pre-order sheets; ordered by sheet_no, Rows[1] is the sheet
            // made second, by NewPreOrder.
            var sheets = Client.Sql("select sheet_no, total_amount from co_t_order_main where sup_no = 'WS01' and trans_no = 'Y' and oper_id = 'W01' order by sheet_no");
            Assert.Equal(2, sheets.Rows.Count);
            Assert.Equal(248m, Convert.ToDecimal(sheets.Rows[1]["total_amount"]));
            var list = Ok(c.Post(Cg, "GetPreOrderList", new { begin = Today, end = Today, row = "10" }))["list"];
            // The route's list, once sorted, must name exactly the two sheets just written.
            Assert.Equal(sheets.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["sheet_no"]), list.Select(x => (string)x["sheet_no"]).OrderBy(x => x));
            Assert.Equal("王记蔬菜", (string)list[0]["sup_name"]);

            var lines = Ok(c.Post(Cg, "GetPreCGItemDetail", new { key = "", row = "10" }))["list"];
            // Traced: W0005 shows real_qty 25, its ret_qty, and W0002 with ret_qty 0 is absent.
            Assert.Equal(new[] { "W0001", "W0003", "W0004", "W0005" }, lines.Select(x => (string)x["item_no"]).OrderBy(x => x));
            Assert.Equal(25m, (decimal)Row(lines, "W0005")["real_qty"]);
            Assert.Equal(58m, (decimal)Row(lines, "W0003")["price"]);
            // The key matches item names, and only W0005's name contains it.
            Assert.Equal(new[] { "W0005" }, Ok(c.Post(Cg, "GetPreCGItemDetail", new { key = "土豆", row = "10" }))["list"].Select(x => (string)x["item_no"]));

            Assert.Equal("商品不能为空", Error(c.Post(NewCg, "NewPreOrder", new { list = "[]" })));
        }

        [Fact]
        public void Pre_order_sheet_numbers_come_from_the_PO_counter_one_after_another()
        {
            var c = Login("W01", "w01pass");
            // The PO counter is read before and after the two calls to bound the numbers handed
            // out.
            int before = Convert.ToInt32(Client.Sql("select sheet_value from sys_t_sheet_no where sheet_id = 'PO'").Rows[0][0]);
            var line = Json(new { item_no = "W0003", real_qty = 1, ret_qty = 1, unit_no = "箱" });
            Ok(c.Post(Cg, "CreatePreOrder", new { supcust_no = "WS02", list = line }));
            Ok(c.Post(Cg, "CreatePreOrder", new { supcust_no = "WS02", list = line }));
            int after = Convert.ToInt32(Client.Sql("select sheet_value from sys_t_sheet_no where sheet_id = 'PO'").Rows[0][0]);

            // Exactly two are counted, so WS02 must have no other pre-order sheets.
            var nos = Client.Sql("select sheet_no from co_t_order_main where sup_no = 'WS02' and trans_no = 'Y' order by sheet_no").Rows
                .Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToArray();
            Assert.Equal(2, nos.Length);
            // Sheet numbers are "PO00", the day as yyMMdd and four digits; a number ending in 0037
            // gives 37 below.
            string prefix = "PO00" + DateTime.Now.ToString("yyMMdd");
            Assert.All(nos, n => Assert.Matches("^" + prefix + "[0-9]{4}$", n));
            var numbers = nos.Select(n => int.Parse(n.Substring(prefix.Length))).ToArray();
            // Both numbers exceed the counter's start, rise in call order and stay within its end,
            // so each sheet took its number from the counter in turn.
            Assert.True(numbers[0] > before && numbers[1] > numbers[0] && numbers[1] <= after, string.Join(",", nos) + " " + before + "-" + after);
            // Each sheet has one child line, two in all.
            Assert.Equal(2, Client.Sql("select count(*) from co_t_order_child where sheet_no in ('" + nos[0] + "','" + nos[1] + "')").Rows[0][0]);
        }

        // ---------------------------------------------------------------- W7 purchase orders

        [Fact]
        public void W7_purchase_orders_list_detail_and_supply_confirmed_across_sheets()
        {
            var c = Login("W01", "w01pass");
            var dec = new { begin = "2025-12-01", end = "2025-12-31", row = "10" };
            var orders = Ok(c.Post(Cg, "GetCGOrderList", dec))["list"].Select(x => (string)x["sheet_no"]).OrderBy(x => x);
            // WPO0003 is not among W01's orders in this range.
            Assert.Equal(new[] { "WPO0001", "WPO0002", "WPO0004" }, orders);
            // The newcg_ass route must return the same set.
            Assert.Equal(orders, Ok(c.Post(NewCg, "GetCGOrderList", dec))["list"].Select(x => (string)x["sheet_no"]).OrderBy(x => x));

            var two = Json("WPO0001", "WPO0002");
            var sum = Ok(c.Post(Cg, "GetCGItemDetail", new { sheet_no = two }))["list"];
            // Summed over both sheets, W0001 comes to 14 and W0005 to 8.
            Assert.Equal(14m, (decimal)Row(sum, "W0001")["real_qty"]);
            Assert.Equal(8m, (decimal)Row(sum, "W0005")["real_qty"]);
            // newcg_ass takes sheet_no as a JSON array rather than a string and must give the same
            // list text, order included.
            Assert.Equal(sum.ToString(), Ok(c.Post(NewCg, "GetCGItemDetail", new { sheet_no = new[] { "WPO0001", "WPO0002" } }))["list"].ToString());
            Assert.Equal(14m, (decimal)Row(Ok(c.Post(Cg, "GetCgOrderDetailRange", new { sheet_no = two }))["list"], "W0001")["order_qnty"]);

            // The key matches part of a sheet number, and Single proves that only WPO0002 matches.
            var main = Ok(c.Post(Cg, "GetCgOrderMain", new { key = "0002", row = "10", start_time = "2025-12-01", end_time = "2025-12-31" }))["list"].Single();
            Assert.Equal("WPO0002", (string)main["sheet_no"]);
            Assert.Equal(2, (int)main["scan_qty"]);
            var detail = Ok(c.Post(Cg, "GetCgOrderDetail", new { sheet_no = "WPO0001" }));
            Assert.Equal("W-07", (string)detail["show_num"]);
            Assert.Equal(new[] { "WPK0001", "WPK0002" }, detail["list"].Select(x => (string)x["pick_barcode"]));
            Assert.Equal("数据不存在", Error(c.Post(Cg, "GetCgOrderDetail", new { sheet_no = "WPO9999" })));

            // The 12 committed for W0001 are split in sheet order: WPO0001 takes 10 and WPO0002
            // the remaining 12 − 10 = 2, and WPO0001's sub_amount is 10 × 2.4 = 24.
            Ok(c.Post(NewCg, "CgCommit", new { sheet_no = two, item_no = "W0001", qty = 12, price = 2.4 }));
            var first = Row(Ok(c.Post(NewCg, "GetCGDetailFormElect", new { sheet_no = "WPO0001" }))["list"], "W0001");
            var last = Row(Ok(c.Post(NewCg, "GetCGDetailFormElect", new { sheet_no = "WPO0002" }))["list"], "W0001");
            Assert.Equal(10m, (decimal)first["real_qty"]);
            Assert.Equal(24m, (decimal)first["sub_amount"]);
            Assert.Equal(2m, (decimal)last["real_qty"]);
            // The commit also sets work_man on WPO0002.
            Assert.Equal("王采购", Client.Sql("select work_man from co_t_order_main where sheet_no = 'WPO0002'").Rows[0][0]);
            // W0003 is on neither sheet, so the commit is refused.
            Assert.Equal("单据中没有该商品", Error(c.Post(NewCg, "CgCommit", new { sheet_no = two, item_no = "W0003", qty = 1, price = 1 })));
        }

        // ---------------------------------------------------------------- W8 certificates and vouchers

        [Fact]
        public void W8_item_and_supplier_vouchers_are_written_then_read_back()
        {
            var c = Login("W01", "w01pass");
            var sheet = Json("WPO0004");
            // AddItemVoucher writes one item; AddItemVoucher2 takes several items, separated by
            // commas, on the same sheet.
            Ok(c.Post(Item, "AddItemVoucher", new { sheet_no = sheet, item_no = "W0002", voucher_url1 = "w/a1.jpg", voucher_url2 = "w/a2.jpg", voucher_no = "WV1", ms_other = "first" }));
            Ok(c.Post(Item, "AddItemVoucher2", new { sheet_no = sheet, item_no = "W0002,W0005", voucher_url1 = "w/b1.jpg", voucher_url2 = "w/b2.jpg", voucher_no = "WV2", ms_other = "both" }));
            var v = Ok(c.Post(Item, "GetVoucher", new { item_no = "W0005", supcust_no = "WS01" }));
            Assert.Equal("w/b1.jpg", (string)v["voucher_url1"]);
            Assert.Equal("WV2", (string)v["voucher_no"]);
            // W0002 now shows WV2, so the second voucher replaced the first rather than adding
            // one, and the count below stays 1.
            Assert.Equal("WV2", (string)Ok(c.Post(Item, "GetVoucher", new { item_no = "W0002", supcust_no = "WS01" }))["voucher_no"]);
            // Assert.Null passes only if voucher_no is missing from the reply, since a JSON null
            // arrives as a JValue rather than null.
            Assert.Null(Ok(c.Post(Item, "GetVoucher", new { item_no = "W0005", supcust_no = "WS02" }))["voucher_no"]);
            Assert.Equal(1, Client.Sql("select count(*) from ot_safe_account_flow where sheet_no = 'WPO0004' and item_no = 'W0002'").Rows[0][0]);
            Assert.Equal("WPO0004", (string)Row(Ok(c.Post(Cg, "GetCgOrderDetailRange", new { sheet_no = sheet }))["list"], "W0005")["sheet_no"]);

            Assert.Equal("w/ws02-yy.jpg", (string)Ok(c.Post(Shop, "GetSupCustVoucher", new { supcust_no = "WS02" }))["voucher_url1"]);
            Ok(c.Post(Shop, "AddSupCustVoucher", new { supcust_no = "WC02", voucher_url1 = "w/s1.jpg", voucher_url2 = "w/s2.jpg", voucher_url1_date = "2026-01-05", voucher_url2_date = "2026-02-05" }));
            Ok(c.Post(Shop, "AddSupCustVoucher", new { supcust_no = "WC02", voucher_url1 = "w/s3.jpg", voucher_url2 = "w/s4.jpg", voucher_url1_date = "2026-03-05", voucher_url2_date = "2026-04-05" }));
            var s = Ok(c.Post(Shop, "GetSupCustVoucher", new { supcust_no = "WC02" }));
            // The second AddSupCustVoucher for WC02 replaced the first: its later file and date
            // are read back, and one row remains.
            Assert.Equal("w/s3.jpg", (string)s["voucher_url1"]);
            Assert.Equal("2026-04-05", (string)s["voucher_url2_date"]);
            Assert.Equal(1, Client.Sql("select count(*) from ot_safe_account_flow where supcust_no = 'WC02'").Rows[0][0]);
        }

        [Fact]
        public void W8_images_are_saved_as_sent_and_resized_to_the_size_asked()
        {
            var c = new Client();
            // Posts the fixed PNG as "file" plus form fields read in name/value pairs; no token is
            // sent.
            JObject Upload(string t, params string[] fields)
            {
                var form = new MultipartFormDataContent();
                form.Add(new ByteArrayContent(Png40x30), "file", "w.png");
                for (int i = 0; i < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
                return c.Send(new HttpRequestMessage(HttpMethod.Post, Client.Url(Img, t)) { Content = form });
            }
            byte[] Fetch(JObject r) => new HttpClient().GetByteArrayAsync((string)r["img_url"]).Result;
            // In a PNG, the width sits big-endian in bytes 16 to 19 and the height in bytes 20 to
            // 23; only the low two bytes of each are read, which is enough for sizes below 65536.
            int[] Size(byte[] png) => new[] { png[18] << 8 | png[19], png[22] << 8 | png[23] };

            // A plain upload keeps the 40 × 30 size.
            Assert.Equal(new[] { 40, 30 }, Size(Fetch(Ok(Upload("upload_img")))));
            var sized = Ok(Upload("upload_img_with_wh", "img_type", "png", "img_width", "20", "img_height", "10"));
            Assert.EndsWith(".png", (string)sized["img_path"]);
            Assert.Equal(new[] { 20, 10 }, Size(Fetch(sized)));
            // A width of 0 is refused.
            Assert.Equal("图片指定宽度不正确", Error(Upload("upload_img_with_wh", "img_type", "png", "img_width", "0", "img_height", "10")));
            // A form without a file part is refused.
            Assert.Equal("图片为空", Error(c.Send(new HttpRequestMessage(HttpMethod.Post, Client.Url(Img, "upload_img")) { Content = new MultipartFormDataContent { { new StringContent("x"), "a" } } })));
        }

        /// <summary>a 40 x 30 red PNG</summary>
        static readonly byte[] Png40x30 = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAK0lEQVR4nO3NMQ0AAAgDsGmafwHIQgYcTfo3056IWCwWi8VisVgsFov/xgsth36Mmzf4yAAAAABJRU5ErkJggg==");

        // ---------------------------------------------------------------- W9 barcode certificates, batch trace

        [Fact]
        public void W9_barcode_vouchers_and_the_batch_trace()
        {
            var c = Login("W06", "w06pass");
            var byPick = Ok(c.Post(Bar, "BarcodeVoucher", new { barcode = "WPK0005", batch_num = "WBAT05" }));
            Assert.Equal("W0003", (string)byPick["item_no"]);
            Assert.Equal("WV0003", (string)byPick["voucher_no"]);
            // The second pair is found through its batch rather than its pick barcode.
            var byBatch = Ok(c.Post(Bar, "BarcodeVoucher", new { barcode = "WPK0006", batch_num = "WBAT06" }));
            Assert.Equal("产地证明", (string)byBatch["ms_other"]);
            Assert.Equal("数据不存在", Error(c.Post(Bar, "BarcodeVoucher", new { barcode = "WNONE", batch_num = "WNONE" })));

            // One batch's trace joins the sale sheet, purchase order WPO0003, the receipt, the
            // certificate images, the customer and the car.
            var flow = Ok(c.Post(Bar, "GetFlow", new { batch_num = "WBAT05", stock_batch_no = "WSB05", pick_barcode = "WPK0105" }));
            Assert.Equal("WSS0001", (string)flow["sheet_no"]);
            Assert.Equal("WPO0003", (string)flow["Cg_Sheet_no"]);
            Assert.Equal(("WRK0001", "魏经办"), ((string)flow["Rk_Sheet_no"], (string)flow["Rk_sup_man"]));
            // EndsWith ignores whatever prefix the reply puts before the stored path.
            Assert.EndsWith("/w/hg-wsb05.jpg", (string)flow["Pz_HG"]);
            Assert.EndsWith("/w/wf01-1.jpg", (string)flow["factory_url1"]);
            Assert.Equal("五二饭店", (string)flow["Fx_sup_name"]);
            Assert.Equal("WCAR1", (string)flow["Car_no"]);
            Assert.Equal("W0004", (string)Ok(c.Post(Bar, "GetFlow", new { batch_num = "WBAT06", stock_batch_no = "WSB06", pick_barcode = "WPK0106" }))["item_no"]);
            // An unknown pick barcode answers 301.
            Assert.Equal("条码不存在", Error(c.Post(Bar, "GetFlow", new { batch_num = "WBAT05", stock_batch_no = "WSB05", pick_barcode = "WPK9999" }), "301"));

            // Scanning a product barcode returns one row for W0003 with its certificate image
            // path; another barcode returns an empty list.
            var scan = Ok(c.Post(Cg, "GetBarCode", new { BarCode = "6900870000035" }))["list"].Single();
            Assert.Equal("W0003", (string)scan["item_no"]);
            Assert.Equal("w/ws02-yy.jpg", (string)scan["pt1"]);
            Assert.Empty((JArray)Ok(c.Post(Cg, "GetBarCode", new { BarCode = "6900870000066" }))["list"]);
        }
    }
}
