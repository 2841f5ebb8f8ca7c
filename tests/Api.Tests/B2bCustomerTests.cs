/*
 * Drives the b2b customer and catalogue endpoints through Client and checks the JSON replies
 * against the seeded customers and goods. Most tests log in through Mina, which keeps the returned
 * token on the Client so that later calls run as that customer. Ok, Error, Datas, Ids and Price
 * unpack a reply: Ok fails the test unless errId is "200", and Error fails it when errId is "200".
 * Several tests first reset seeded rows with Client.Sql, and those that change a password put it
 * back, so they start from known data whatever ran before.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// b2b customer and catalogue jobs B1-B11 (seed tests/seed/b2b_customer.sql): the shop's customers
    /// A001 (head office of group A1, level 2), A002 (its branch, level 1, MD5 password), A003 (no
    /// group, level 3), A004 (no level, not bound), and the goods A0001-A0008 in classes A1/A2.
    /// </summary>
    public class B2bCustomerTests
    {
        /// <summary>
        /// The mina and weixin paths share action names such as login, get_info, verify_bind and
        /// get_company, so a test can call the same action on both and compare how each one checks
        /// passwords and tokens.
        /// </summary>
        const string Oper = "b2b/mina/oper", Goods = "b2b/mina/goods", Cls = "b2b/mina/goods_cls";
        const string WxOper = "b2b/weixin/oper";

        static string Md5(string s)
            => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));

        /// <summary>
        /// Passes the whole reply as the assertion message, so a failing call shows what the server
        /// answered.
        /// </summary>
        static JObject Ok(JObject r)
        {
            Assert.True((string)r["errId"] == "200", r.ToString());
            return r;
        }

        /// <summary>
        /// Only checks that the call failed, whatever its errId; the caller compares the returned
        /// errMsg with the expected text.
        /// </summary>
        static string Error(JObject r)
        {
            Assert.NotEqual("200", (string)r["errId"]);
            return (string)r["errMsg"];
        }

        /// <summary>
        /// Goes through Ok, so a failed reply fails the test before the cast to JArray; B6 reads a
        /// second array from the key "line".
        /// </summary>
        static JArray Datas(JObject r, string key = "datas") => (JArray)Ok(r)[key];

        /// <summary>
        /// Keeps the rows in reply order, so Assert.Equal on the result checks the order as well as
        /// the members.
        /// </summary>
        static string[] Ids(JArray rows, string key = "goods_id") => rows.Select(x => (string)x[key]).ToArray();

        /// <summary>
        /// First throws when no row has the goods_id, which fails the test.
        /// </summary>
        static decimal Price(JArray rows, string goods_id) => (decimal)rows.First(x => (string)x["goods_id"] == goods_id)["price"];

        /// <summary>a mina client logged in as the customer</summary>
        static Client Mina(string card_id, string vip_pass, string open_id = null)
        {
            var c = new Client();
            var r = Ok(c.Get(Oper, "login", new { card_id, vip_pass, is_bind = "1", open_id = open_id ?? "o" + card_id }));
            c.Token = (string)r["token"];
            return c;
        }

        // ---------------------------------------------------------------- B1 log in, bind, auto-login, unbind

        [Fact]
        public void B1_login_binds_the_open_id_auto_login_finds_it_and_remove_bind_ends_it()
        {
            // Unbinds A004 first, so the weixin login below starts from the unbound state whatever
            // earlier runs left.
            Client.Sql("update bi_t_supcust_info set is_bind = '0', open_id = null where supcust_no = 'A004'");
            var wx = new Client();
            // A004 logs in with its mobile number as card_id and an upper-case MD5 of its
            // password, and the reply still gives card_id A004.
            Assert.Equal("A004", (string)Ok(wx.Get(WxOper, "login", new { card_id = "13900000004", vip_pass = Md5("a004pw").ToUpper(), is_bind = "1", open_id = "wA004" }))["card_id"]);
            Assert.Equal("A004", (string)Ok(wx.Get(WxOper, "get_info"))["cus_no"]);

            var auto = new Client();
            // A fresh client that sends only the open id gets the bound customer, and its next
            // get_info call succeeds without any login.
            var bound = Ok(auto.Get(WxOper, "verify_bind", new { open_id = "wA004" }));
            Assert.Equal("1", (string)bound["login_status"]);
            Assert.Equal("A004", (string)bound["card_id"]);
            Assert.Equal("甲四饭店", (string)Ok(auto.Get(WxOper, "get_info"))["cus_name"]);

            // Binds the same open id through mina with the plain password; after remove_bind, a
            // fresh client's verify_bind reports login_status "0".
            var mina = Mina("A004", "a004pw", "wA004");
            Assert.Equal("甲四饭店", (string)Ok(mina.Get(Oper, "get_info"))["cus_name"]);
            Assert.Equal("A004", (string)Ok(mina.Get(Oper, "remove_bind", new { open_id = "wA004" }))["card_id"]);
            Assert.Equal("0", (string)Ok(new Client().Get(WxOper, "verify_bind", new { open_id = "wA004" }))["login_status"]);

            var pc = new Client();
            // pc_login first refuses a wrong password with the wrong-password message, then
            // accepts A001 with its plain stored password.
            Assert.Equal("密码错误", Error(pc.Get(WxOper, "pc_login", new { card_id = "A001", vip_pass = "nope" })));
            Assert.Equal("1", (string)Ok(pc.Get(WxOper, "pc_login", new { card_id = "A001", vip_pass = "A001pw" }))["is_branch"]);
            Assert.Equal("甲一超市", (string)Ok(pc.Get(WxOper, "get_info"))["cus_name"]);
        }

        [Fact]
        public void Login_accepts_the_stored_password_plain_or_as_its_md5_and_refuses_others()
        {
            var c = new Client();
            // mina: plain stored A001pw in any case; MD5 stored (A002) from the typed password
            Assert.Equal("A001", (string)Ok(c.Get(Oper, "login", new { card_id = "A001", vip_pass = "a001PW", open_id = "oA001" }))["card_id"]);
            Assert.Equal("A002", (string)Ok(c.Get(Oper, "login", new { card_id = "13900000002", vip_pass = "a002pw", open_id = "oA002" }))["card_id"]);
            Assert.Equal("密码错误", Error(c.Get(Oper, "login", new { card_id = "A002", vip_pass = "a002", open_id = "oA002" })));
            Assert.Equal("密码错误", Error(c.Get(Oper, "login", new { card_id = "A002", vip_pass = Md5("a002pw"), open_id = "oA002" }))); // not the stored MD5 itself
            // Stores A003's password as an MD5 so the mina login must hash the typed password to
            // match; the finally block puts the plain a003pw back, because later tests log A003 in
            // with it.
            Client.Sql($"update sa_t_mobile_oper set oper_pwd = '{Md5("A003Pw")}' where oper_id = 'A003'");
            try { Assert.Equal("A003", (string)Ok(c.Get(Oper, "login", new { card_id = "A003", vip_pass = "A003Pw", open_id = "oA003" }))["card_id"]); }
            finally { Client.Sql("update sa_t_mobile_oper set oper_pwd = 'a003pw' where oper_id = 'A003'"); }
            // An unknown card id gets the no-such-user message, not the wrong-password one.
            Assert.Equal("用户不存在", Error(c.Get(Oper, "login", new { card_id = "A999", vip_pass = "x", open_id = "x" })));
            // weixin sends the MD5 of the typed password
            Assert.Equal("2", (string)Ok(c.Get(WxOper, "login", new { card_id = "A001", vip_pass = Md5("A001pw"), is_bind = "1", open_id = "oA001" }))["cus_level"]);
            Assert.Equal("1", (string)Ok(c.Get(WxOper, "login", new { card_id = "A002", vip_pass = Md5("a002pw"), is_bind = "1", open_id = "oA002" }))["cus_level"]);
            Assert.Equal("密码错误", Error(c.Get(WxOper, "login", new { card_id = "A002", vip_pass = "a002pw", is_bind = "1", open_id = "oA002" })));
        }

        // ---------------------------------------------------------------- B2 profile and company data

        [Fact]
        public void B2_profile_and_company_data()
        {
            var c = Mina("A001", "A001pw");
            var info = Ok(c.Get(Oper, "get_info"));
            // create_time comes back as text to the second, in the form yyyy-MM-dd HH:mm:ss.
            Assert.Equal(new[] { "A001", "甲一超市", "13900000001", "110101199001011234", "2026-01-02 08:30:00" },
                new[] { "cus_no", "cus_name", "mobile", "cus_idcard", "create_time" }.Select(k => (string)info[k]));

            var company = new { cus_no = "A001", bank_user = "甲一", bank_name = "甲银行", bank_no = "6222000011112222", tax_code = "91A001", invoice_title = "甲一超市有限公司" };
            Ok(c.Post(Oper, "save_company", company));
            // Saves a second time with only bank_no changed; get_company then returns the new
            // number, so a save replaces the data rather than adding another row.
            Ok(c.Post(Oper, "save_company", new { company.cus_no, company.bank_user, company.bank_name, bank_no = "6222000033334444", company.tax_code, company.invoice_title }));
            var got = Ok(c.Get(Oper, "get_company", new { cus_no = "A001" }));
            Assert.Equal(new[] { "甲一", "甲银行", "6222000033334444", "91A001", "甲一超市有限公司" },
                new[] { "bank_user", "bank_name", "bank_no", "tax_code", "invoice_title" }.Select(k => (string)got[k]));
            // The bank number is stored in sup_acct_no of the customer's row in bi_t_supcust_info.
            Assert.Equal("6222000033334444", Client.Sql("select sup_acct_no from bi_t_supcust_info where supcust_no = 'A001'").Rows[0][0]);
            // only the logged-in customer's own company data
            Assert.Equal("没有权限", Error(c.Post(Oper, "save_company", new { cus_no = "A003", company.bank_user, company.bank_name, company.bank_no, company.tax_code, company.invoice_title })));
            Assert.Equal("没有权限", Error(c.Get(Oper, "get_company", new { cus_no = "A003" })));
            // Without a token the call fails with errId "401" on both the mina and the weixin
            // path.
            Assert.Equal("401", (string)new Client().Get(Oper, "get_company", new { cus_no = "A001" })["errId"]);
            Assert.Equal("401", (string)new Client().Get(WxOper, "get_company", new { cus_no = "A001" })["errId"]);
        }

        // ---------------------------------------------------------------- B3 change password

        static string SentCode(string mobile) => (string)Client.OutsideGet("/sms/sent?mobile=" + mobile)["code"];

        [Fact]
        public void B3_change_password_with_the_texted_code_and_without()
        {
            // Resets the password first, since a run that failed halfway could have left a003new.
            Client.Sql("update sa_t_mobile_oper set oper_pwd = 'a003pw' where oper_id = 'A003'");
            var c = Mina("A003", "a003pw");
            Ok(c.Get(Oper, "send_ver_code"));
            string code = SentCode("13900000003");
            // A right code does not make up for a wrong old password.
            Assert.Equal("原密码有误", Error(c.Get(Oper, "change_pwd", new { vip_pass = "wrong", new_vip_pass = "a003new", ver_code = code })));
            Assert.Equal("A003", (string)Ok(c.Get(Oper, "change_pwd", new { vip_pass = "a003pw", new_vip_pass = "a003new", ver_code = code }))["card_id"]);
            // After the change the old password is refused, and the following Mina call fails the
            // test unless the new one works.
            Assert.Equal("密码错误", Error(c.Get(Oper, "login", new { card_id = "A003", vip_pass = "a003pw", open_id = "oA003" })));
            Mina("A003", "a003new");

            // update_pwd needs no verification code; it puts a003pw back for the other tests.
            Ok(c.Get(Oper, "update_pwd", new { vip_pass = "a003new", new_vip_pass = "a003pw" }));
            Mina("A003", "a003pw");
        }

        [Fact]
        public void A_verification_code_is_refused_when_wrong_or_expired()
        {
            Client.Sql("update sa_t_mobile_oper set oper_pwd = 'a003pw' where oper_id = 'A003'");
            var c = Mina("A003", "a003pw");
            Ok(c.Get(Oper, "send_ver_code"));
            string code = SentCode("13900000003");
            // Picks a code sure to differ from the one sent: 654321 when the sent code is 123456,
            // else 123456.
            string other = code == "123456" ? "654321" : "123456";
            Assert.Equal("验证码错误", Error(c.Get(Oper, "change_pwd", new { vip_pass = "a003pw", new_vip_pass = "a003x", ver_code = other })));
            // Moves the code's disable_time one minute into the past, so the right code is now
            // expired and refused like a wrong one.
            Client.Sql("update bi_sms_code set disable_time = dateadd(minute, -1, getdate()) where moblie = '13900000003'");
            Assert.Equal("验证码错误", Error(c.Get(Oper, "change_pwd", new { vip_pass = "a003pw", new_vip_pass = "a003x", ver_code = code })));
            // Both changes were refused, so A003 still logs in with a003pw.
            Mina("A003", "a003pw");
        }

        // ---------------------------------------------------------------- B4 balance, credit, group

        [Fact]
        public void B4_balance_credit_and_head_office_group()
        {
            var c = Mina("A001", "A001pw");
            var b1 = Ok(c.Get(Oper, "get_balance", new { cus_no = "A001" }));
            var b2 = Ok(Mina("A002", "a002pw").Get(Oper, "get_balance", new { cus_no = "A002" }));
            // A customer may read only its own balance.
            Assert.Equal("没有权限", Error(c.Get(Oper, "get_balance", new { cus_no = "A002" })));
            // Balances and credit come back as strings with two decimals: A001 -450.00 and
            // 5000.00, A002 -80.00 and 1000.00.
            Assert.Equal(new[] { "-450.00", "5000.00", "-80.00", "1000.00" }, new[] { b1["balance"], b1["credit_amt"], b2["balance"], b2["credit_amt"] }.Select(x => (string)x));

            // The head office's group balance has a row for each customer of the group, the branch
            // A002 included.
            var group = Datas(c.Get(Oper, "get_group_balance", new { cus_no = "A001" }));
            Assert.Equal(-450m, (decimal)group.First(x => (string)x["supcust_no"] == "A001")["sum_money"]);
            Assert.Equal(-80m, (decimal)group.First(x => (string)x["supcust_no"] == "A002")["sum_money"]);
            // The branch A002 is refused for having no head-office rights, while A003, outside the
            // group, gets the plain no-permission message.
            Assert.Equal("无总部权限", Error(Mina("A002", "a002pw").Get(Oper, "get_group_balance", new { cus_no = "A002" })));
            Assert.Equal("没有权限", Error(Mina("A003", "a003pw").Get(Oper, "get_group_balance", new { cus_no = "A001" })));

            // The group's customer list holds the branch A002 but not A003, which has no group.
            var list = Ids(Datas(c.Get(Oper, "get_cus_list", new { cus_no = "A001" })), "supcust_no");
            Assert.Contains("A002", list);
            Assert.DoesNotContain("A003", list);
            // get_all_cus_list searches customers by name; the keyword matches only A002.
            Assert.Equal(new[] { "A002" }, Ids(Datas(c.Get(Oper, "get_all_cus_list", new { keyword = "甲二" })), "supcust_no"));
        }

        // ---------------------------------------------------------------- B5 recharge bonuses, history, ledger

        [Fact]
        public void B5_recharge_bonuses_history_and_ledger()
        {
            var a2 = Mina("A002", "a002pw");
            var bonuses = Datas(a2.Get(Oper, "get_pcash"));
            // Keeps only the bonus tiers seeded for this test (start_cash 9100 to 9400), so other
            // tiers in the data do not change the result; their give_cash values come in the order
            // 92, 91.
            var mine = bonuses.Where(x => (decimal)x["start_cash"] >= 9100 && (decimal)x["start_cash"] <= 9400).Select(x => (decimal)x["give_cash"]);
            Assert.Equal(new[] { 92m, 91m }, mine);
            // a customer who has recharged before gets no first-recharge bonus
            var a1 = Mina("A001", "A001pw");
            Assert.Empty(Datas(a1.Get(Oper, "get_pcash")));

            var recharges = Datas(a1.Get(Oper, "get_recharge_detail"));
            // A001's two recharges come in the order 1000 then 500, with bonuses 50 and 0.
            Assert.Equal(new[] { 1000m, 500m }, recharges.Select(x => (decimal)x["amount"]));
            Assert.Equal(new[] { 50m, 0m }, recharges.Select(x => (decimal)x["give_amount"]));

            var ledger = Datas(a1.Get(Oper, "get_acc_detail"));
            // The ledger lists the settlement entry ARP0001 (-200) before the sale ASO0001 (200).
            Assert.Equal(new[] { "ARP0001", "ASO0001" }, Ids(ledger, "voucher_no"));
            Assert.Equal(new[] { "结算标记", "销售" }, Ids(ledger, "pay_type"));
            Assert.Equal(new[] { -200m, 200m }, ledger.Select(x => (decimal)x["settle_money"]));
            // An unknown token is refused with errId "401", as a missing token is.
            Assert.Equal("401", (string)new Client { Token = "no-such-token" }.Get(Oper, "get_acc_detail")["errId"]);
        }

        // ---------------------------------------------------------------- B6 categories

        [Fact]
        public void B6_categories_of_the_customer_group()
        {
            var c = Mina("A001", "A001pw");
            // The index shows only the top classes the group can see: A1 and A2, neither A3 nor
            // the subclass A101.
            var index = Ids(Datas(c.Get(Cls, "get_index_cls")), "cls_no");
            Assert.Contains("A1", index);
            Assert.Contains("A2", index);
            Assert.DoesNotContain("A3", index);
            Assert.DoesNotContain("A101", index);

            var all = c.Get(Cls, "get_all_cls");
            // Only classes starting with "A" are compared, so other top classes in the data do not
            // matter.
            Assert.Equal(new[] { "A1", "A2" }, Ids(Datas(all), "cls_no").Where(x => x.StartsWith("A")));
            // The second-level classes come in the separate array "line".
            Assert.Equal(new[] { "A101", "A102", "A201" }, Ids(Datas(all, "line"), "cls_no"));
            var sub = Datas(c.Get(Cls, "get_cls_no", new { cls_parent_no = "A1" }));
            Assert.Equal(new[] { "甲叶菜", "甲根茎" }, Ids(sub, "cls_name"));
            // The icon's stored path is returned as a full URL that ends in that path.
            Assert.EndsWith("/cls/a101.png", (string)sub[0]["icon_img_full_url"]);
            // A003 has no group: it sees A202 too
            Assert.Equal(new[] { "A201", "A202" }, Ids(Datas(Mina("A003", "a003pw").Get(Cls, "get_cls_no", new { cls_parent_no = "A2" })), "cls_no"));
        }

        // ---------------------------------------------------------------- B7 themed and category goods

        [Fact]
        public void B7_themed_and_category_goods()
        {
            var c = Mina("A001", "A001pw");
            // Theme A5 gives the goods A0001 and A0002, with A0002 priced 5.5 for A001.
            var index = Datas(c.Get(Goods, "get_index_goods", new { theme = "A5" }));
            Assert.Equal(new[] { "A0001", "A0002" }, Ids(index));
            Assert.Equal(5.5m, Price(index, "A0002"));

            // Page 2 of size 2 over the three theme-A6 goods holds only the third, A0004, while
            // total still counts all three matches.
            var page = c.Get(Goods, "get_cls_goods", new { cls_no = "A", theme = "A6", low_price = "", up_price = "", page_no = 2, page_size = 2 });
            Assert.Equal(3, (int)page["total"]);
            Assert.Equal(new[] { "A0004" }, Ids(Datas(page)));
            // With the price limits 5 and 9 only A0002 and A0003 are left.
            var priced = c.Get(Goods, "get_cls_goods", new { cls_no = "A", theme = "", low_price = "5", up_price = "9" });
            Assert.Equal(new[] { "A0002", "A0003" }, Ids(Datas(priced)));
            var pricedPage = c.Get(Goods, "get_cls_goods", new { cls_no = "A", theme = "", low_price = "5", up_price = "9", page_no = 2, page_size = 1 });
            // Page 2 of size 1 gives total 2 and the goods A0003; both go into one string so that
            // a single assertion shows each.
            Assert.Equal("2:A0003", (int)pricedPage["total"] + ":" + string.Join(",", Ids(Datas(pricedPage))));
            // Theme "5" finds nothing, although it is part of the theme name A5.
            Assert.Empty(Datas(c.Get(Goods, "get_cls_goods", new { cls_no = "A", theme = "5", low_price = "", up_price = "" }))); // not theme A5
        }

        // ---------------------------------------------------------------- B8 search goods

        [Fact]
        public void B8_search_goods_in_a_class_and_everywhere()
        {
            var c = Mina("A001", "A001pw");
            var inCls = c.Get(Goods, "select_cls_goods", new { cls_no = "A1", keyword = "菠菜" });
            // The keyword search inside class A1 finds three goods, A0001, A0006 and A0007.
            Assert.Equal(3, (int)inCls["total"]);
            Assert.Equal(new[] { "A0001", "A0006", "A0007" }, Ids(Datas(inCls)));

            // goods sold by the KG are shown by the gram
            var potato = (JObject)Datas(c.Get(Goods, "search_cls_goods", new { cls_no = "A1", keyword = "土豆" })).Single();
            Assert.Equal("g", (string)potato["unit_no"]);
            // Shown per gram, the price 0.008 stands for 8 per KG.
            Assert.Equal(0.008m, (decimal)potato["price"]);

            // Searches every class by keyword, with no lower price limit and an upper limit of 10.
            var all = Datas(c.Get(Goods, "select_all_goods", new { keyword = "甲", theme = "A5", low_price = "", up_price = "10" }));
            Assert.Equal(new[] { "A0001", "A0002" }, Ids(all));
            // Page 2 of size 1 over the same search holds only the second match.
            Assert.Equal(new[] { "A0002" }, Ids(Datas(c.Get(Goods, "select_all_goods", new { keyword = "甲", theme = "A5", low_price = "", up_price = "10", page_no = 2, page_size = 1 }))));
            Assert.Empty(Datas(c.Get(Goods, "select_all_goods", new { keyword = "甲", theme = "5", low_price = "", up_price = "" })));
        }

        // ---------------------------------------------------------------- B9 goods detail, related goods

        [Fact]
        public void B9_goods_detail_and_related_goods()
        {
            var c = Mina("A001", "A001pw");
            var detail = Ok(c.Get(Goods, "get_goods_detail", new { goods_id = "A0001" }));
            Assert.Equal("甲菠菜", (string)detail["goods_name"]);
            Assert.Equal("3.2000", (string)detail["price"]);
            // The detail images come as one comma-separated string, each path made into a full URL
            // under Client.Base plus "/From/Image/".
            Assert.EndsWith("/g/a1d1.png," + Client.Base + "/From/Image/g/a1d2.png", (string)detail["detail_img_full_url"]);
            Assert.Equal("10.0000", (string)Ok(c.Get(Goods, "get_goods_detail", new { goods_id = "A0004" }))["price"]);

            Assert.Equal(new[] { "A0006", "A0007" }, Ids(Datas(c.Get(Goods, "get_related_goods", new { goods_id = "A0001" }))));
            // Puts A0007 in the cart, so it drops out of the related goods of A0006 below.
            Ok(c.Get("b2b/mina/shopcart", "add", new { goods_id = "A0007", qty = 1 }));
            Assert.Equal(new[] { "A0001" }, Ids(Datas(c.Get(Goods, "get_related_goods", new { goods_id = "A0006" })))); // A0007 is in the cart
            // A0002 has no related goods.
            Assert.Empty(Datas(c.Get(Goods, "get_related_goods", new { goods_id = "A0002" })));
            // An unknown goods_id gets the goods-not-found message.
            Assert.Equal("商品不存在！", Error(c.Get(Goods, "get_goods_detail", new { goods_id = "A9999" })));
        }

        // ---------------------------------------------------------------- B10 favourites

        [Fact]
        public void B10_favourites_by_goods_and_class()
        {
            // Clears A002's favourites, so the lists below hold only what this test adds.
            Client.Sql("delete from tr_collect where cus_no = 'A002'");
            var c = Mina("A002", "a002pw");
            // A new favourite is answered with data "1".
            Assert.Equal("1", (string)Ok(c.Get(Goods, "add_collect", new { goods_id = "A0001" }))["data"]);
            Assert.Equal("1", (string)Ok(c.Get(Goods, "add_collect", new { goods_id = "A0004" }))["data"]);
            var mine = Datas(c.Get(Goods, "get_collect_goods", new { cus_no = "A002" }));
            Assert.Equal(new[] { "A0001", "A0004" }, Ids(mine));
            Assert.Equal(11m, Price(mine, "A0004"));
            // The favourite classes are those of the two goods: A1 for A0001 and A2 for A0004.
            Assert.Equal(new[] { "A1", "A2" }, Ids(Datas(c.Get(Cls, "get_collect_cls", new { cus_no = "A002" })), "cls_no"));
            Assert.Equal(new[] { "A0004" }, Ids(Datas(c.Get(Goods, "get_collect_cls_goods", new { cls_no = "A2", cus_no = "A002" }))));

            // Another customer may not delete A002's favourite, and a call without a token gets
            // "401".
            Assert.Equal("没有权限", Error(Mina("A001", "A001pw").Get(Goods, "del_collect", new { goods_id = "A0001", cus_no = "A002" })));
            Assert.Equal("401", (string)new Client().Get("b2b/weixin/goods", "del_collect", new { goods_id = "A0001", cus_no = "A002" })["errId"]);
            Ok(c.Get(Goods, "del_collect", new { goods_id = "A0001", cus_no = "A002" }));
            Assert.Equal(new[] { "A0004" }, Ids(Datas(c.Get(Goods, "get_collect_goods", new { cus_no = "A002" }))));
        }

        [Fact]
        public void Adding_a_favourite_twice_takes_it_away_again()
        {
            Client.Sql("delete from tr_collect where cus_no = 'A003'");
            var c = Mina("A003", "a003pw");
            // Reads is_collect from the goods detail, which shows whether the logged-in customer
            // has the goods as a favourite.
            string Collected() => (string)Ok(c.Get(Goods, "get_goods_detail", new { goods_id = "A0002" }))["is_collect"];
            Assert.Equal("1", (string)Ok(c.Get(Goods, "add_collect", new { goods_id = "A0002" }))["data"]);
            Assert.Equal("1", Collected());
            // The second add answers "0" and removes the favourite, so add_collect toggles it.
            Assert.Equal("0", (string)Ok(c.Get(Goods, "add_collect", new { goods_id = "A0002" }))["data"]);
            Assert.Equal("0", Collected());
            // another customer's favourite of the same goods stays
            Assert.Equal(1, Client.Sql("select count(*) from tr_collect where cus_no = 'A001' and goods_id = 'A0002'").Rows[0][0]);
        }

        // ---------------------------------------------------------------- B11 recently bought

        [Fact]
        public void B11_recently_bought_classes_and_goods()
        {
            var c = Mina("A001", "A001pw");
            // A001 has bought goods in the classes A1 and A2.
            Assert.Equal(new[] { "A1", "A2" }, Ids(Datas(c.Get(Cls, "get_recently_cls", new { cus_no = "A001" })), "cls_no"));
            var veg = c.Get(Goods, "get_recently_cls_goods", new { cls_no = "A1", cus_no = "A001" });
            // In A1 the recent goods are A0001 and A0003, with total "2".
            Assert.Equal("2", (string)veg["total"]);
            Assert.Equal(new[] { "A0001", "A0003" }, Ids(Datas(veg)));
            Assert.Equal(new[] { "A0004" }, Ids(Datas(c.Get(Goods, "get_recently_cls_goods", new { cls_no = "A2", cus_no = "A001" }))));
            // A003 has bought nothing, so its list is empty rather than an error.
            Assert.Empty(Datas(Mina("A003", "a003pw").Get(Cls, "get_recently_cls", new { cus_no = "A003" })));
            // One customer may not read another customer's recently bought classes.
            Assert.Equal("没有权限", Error(c.Get(Cls, "get_recently_cls", new { cus_no = "A003" })));
        }
    }
}
