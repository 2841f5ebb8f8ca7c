/*
 * Drives the b2b mini-program API over HTTP through Client and checks the errId and errMsg pair of
 * each JSON reply. One test calls VopHelper directly to check how it splits voice phrases. Most
 * tests first log in through Customer, Other or SalesmanLogin and copy the returned token onto the
 * Client, because calls made without a token come back with errId 401. Some tests read or delete
 * rows through Client.Sql around the API calls, so they rely on the seeded rows. Names built from
 * Tag let the list checks pick out only the rows made by the current run.
 */
using Api.Helper.Vop;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// b2b shop jobs B12-B22 (seed tests/seed/b2b_shop.sql, keys with prefix B): voice lookup, addresses,
    /// banners, feedback, recipes and menu bookings, the salesman's pages, shop settings, image upload.
    /// </summary>
    public class B2bShopTests
    {
        /// <summary>
        /// Route prefixes; each request pairs one of these with an action name such as "add" or
        /// "get_all".
        /// </summary>
        const string Goods = "b2b/mina/goods", Address = "b2b/mina/address", Formula = "b2b/mina/formula", Salesman = "b2b/mina/salesman";

        /// <summary>customer B001 (level 2) logged in on mina</summary>
        static Client Customer()
        {
            var c = new Client();
            // The login asks for card id, password and open_id together; the open_id used here is
            // the one that feedback rows record as openid.
            var r = c.Get("b2b/mina/oper", "login", new { card_id = "B001", vip_pass = "b001pass", open_id = "oB001" });
            // Checked here so that a failed login fails the test at once, instead of every later
            // call failing with 401.
            Assert.Equal("200", (string)r["errId"]);
            c.Token = (string)r["token"];
            return c;
        }

        /// <summary>
        /// The whole reply is passed as the assertion message, so a failure shows the body the
        /// server sent.
        /// </summary>
        static void Ok(JObject r) => Assert.True((string)r["errId"] == "200", r.ToString());

        /// <summary>
        /// Both the code and the exact message text must match; a right code with different wording
        /// fails.
        /// </summary>
        static void Error(string errId, string errMsg, JObject r)
        {
            Assert.Equal(errId, (string)r["errId"]);
            Assert.Equal(errMsg, (string)r["errMsg"]);
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the first six give something like
        /// "3f9a0c", one of about 16.7 million values; these are unlikely to repeat between runs,
        /// but nothing makes them unique.
        /// </summary>
        static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 6);

        // ---------------------------------------------------------------- B12 voice lookup

        [Fact]
        public void B12_voice_lookup_gives_the_quantity_and_the_named_goods_at_the_customers_price()
        {
            var c = Customer();
            // The phrase holds a numeral, a unit and a goods name; the reply carries the parsed
            // quantity as the string "12" and exactly one goods line, priced 2.5 for this
            // customer.
            var r = c.Get(Goods, "vopGetItems", new { vop = "十二个乙白菜" });
            Ok(r);
            Assert.Equal("12", (string)r["qty"]);
            var line = Assert.Single(r["list"]);
            Assert.Equal("B0001", (string)line["goods_id"]);
            Assert.Equal(2.5m, (decimal)line["price"]);

            // A phrase with a name but no unit is refused with 400 rather than matched.
            Error("400", "语音格式有误，未找到匹配的单位", c.Get(Goods, "vopGetItems", new { vop = "乙白菜" }));
            // a short name with no goods of exactly that name: the goods whose name holds it, not all goods
            var near = c.Get(Goods, "vopGetItems", new { vop = "2斤白菜" })["list"];
            // Contains rather than Single, because other goods whose names hold the text may be
            // returned too; Assert.All then requires each returned name to contain it.
            Assert.Contains("B0001", near.Select(g => (string)g["goods_id"]));
            Assert.All(near, g => Assert.Contains("白菜", (string)g["goods_name"]));
        }

        [Fact]
        public void Voice_phrase_with_several_units_splits_at_the_first_unit_after_the_number()
        {
            // 两 is both the numeral two and a unit (a tenth of a 斤); a unit word may also sit in the name
            foreach (var (phrase, num, qty, name) in new[]
            {
                ("两斤乙白菜", "两", "2", "乙白菜"),
                ("3斤乙包菜", "3", "3", "乙包菜"),
                ("两两乙白菜", "2", "2", "乙白菜"),
            })
            {
                // Runs in-process on VopHelper, with no server call.
                var vop = new VopHelper(phrase);
                // Splits the phrase into the number text n and the rest s; for "两斤乙白菜", n is "两"
                // and s is "乙白菜".
                vop.GetNumberBlock(out string n, out string s);
                // The phrase sits inside the compared tuple so that a failing case names itself.
                // In the third case n comes back as "2", not as the written numeral.
                Assert.Equal((phrase, num, name), (phrase, n, s));
                // GetNumber gives the digits: "两" becomes "2", and "2" stays "2".
                Assert.Equal(qty, vop.GetNumber(n));
            }
        }

        // ---------------------------------------------------------------- B13 addresses

        static int AddAddress(Client c, string cus_no, string sname)
        {
            // Every address shares the same mobile and company; only sname and the address built
            // from it differ. The reply's ads_id is the new row's key.
            var r = c.Post(Address, "add", new { cus_no, sname, mobile = "13910000111", address = "乙市" + sname, company = "乙一饭店" });
            Ok(r);
            return (int)r["ads_id"];
        }

        [Fact]
        public void B13_addresses_are_added_changed_read_and_deleted()
        {
            // Empties B001's addresses straight in the database, so the list below starts from
            // nothing and its count and order are exact.
            Client.Sql("delete from tr_address where cus_no = 'B001'");
            var c = Customer();
            string cus = "B001";
            int first = AddAddress(c, cus, "王乙"), second = AddAddress(c, cus, "李乙");
            var all = c.Get(Address, "get_all", new { cus_no = cus })["datas"];
            // get_all returns the addresses in the order they were added.
            Assert.Equal(new[] { "王乙", "李乙" }, all.Select(a => (string)a["sname"]));

            // cus_no is not sent; the read below shows the address still belongs to B001.
            Ok(c.Post(Address, "change", new { ads_id = second, sname = "赵乙", mobile = "13910000113", address = "乙市三路", company = "乙仓库" }));
            var one = c.Get(Address, "get_one", new { ads_id = second });
            Assert.Equal(("赵乙", "乙市三路", "乙仓库", cus), ((string)one["sname"], (string)one["address"], (string)one["company"], (string)one["cus_no"]));

            Ok(c.Get(Address, "delete", new { ads_id = second }));
            // Once deleted, the id is refused by get_one and by change, each with its own message.
            Error("400", "请填写地址！", c.Get(Address, "get_one", new { ads_id = second }));
            Error("400", "该地址已经不存在！", c.Post(Address, "change", new { ads_id = second, sname = "x", mobile = "1", address = "x", company = "x" }));
            // Only the first address is left.
            Assert.Equal(first, (int)Assert.Single(c.Get(Address, "get_all", new { cus_no = cus })["datas"])["ads_id"]);

            // only the logged-in customer's own addresses
            var a = Other();
            // A001's address is made through A001's own session, so it exists whatever B001 may
            // do.
            int foreign = AddAddress(a, "A001", "甲");
            // Requests naming another customer's cus_no get 301. The requests below, which name a
            // foreign ads_id, instead get 400 as if the address were missing.
            Error("301", "没有权限", c.Get(Address, "get_all", new { cus_no = "A001" }));
            Error("301", "没有权限", c.Post(Address, "add", new { cus_no = "A001", sname = "x", mobile = "1", address = "x", company = "x" }));
            Error("400", "地址不存在！", c.Get(Address, "get_one", new { ads_id = foreign }));
            Error("400", "该地址已经不存在！", c.Post(Address, "change", new { ads_id = foreign, sname = "x", mobile = "1", address = "x", company = "x" }));
            // Deleting a foreign address answers 200, yet the next line shows the row still
            // readable by its owner.
            Ok(c.Get(Address, "delete", new { ads_id = foreign }));
            Assert.Equal("甲", (string)a.Get(Address, "get_one", new { ads_id = foreign })["sname"]);
            // A fresh Client carries no token and is refused with 401.
            Error("401", "登录已失效", new Client().Get(Address, "get_all", new { cus_no = "A001" }));
        }

        /// <summary>customer A001 of the customer seed logged in on mina</summary>
        static Client Other()
        {
            var c = new Client();
            // Unlike Customer, this does not check errId; the token is used as returned.
            c.Token = (string)c.Get("b2b/mina/oper", "login", new { card_id = "A001", vip_pass = "A001pw", open_id = "oA001" })["token"];
            return c;
        }

        [Fact]
        public void The_first_address_is_the_default_and_set_default_moves_it()
        {
            // Both customers are cleared so that each default below comes only from the addresses
            // this test adds.
            Client.Sql("delete from tr_address where cus_no in ('B001', 'A001')");
            var c = Customer();
            string cus = "B001", other = "A001";
            // With no addresses, get_default answers ads_id "0".
            Assert.Equal("0", (string)c.Get(Address, "get_default", new { cus_no = cus })["ads_id"]);
            int a1 = AddAddress(c, cus, "甲"), a2 = AddAddress(c, cus, "乙"), a3 = AddAddress(c, cus, "丙");
            int foreign = AddAddress(Other(), other, "丁");
            // The first address added becomes the default without any set_default call.
            Assert.Equal(a1.ToString(), (string)c.Get(Address, "get_default", new { cus_no = cus })["ads_id"]);

            // Moving the default to the third address must also clear the flag on the first.
            Ok(c.Get(Address, "set_default", new { ads_id = a3, cus_no = cus }));
            Assert.Equal(a3.ToString(), (string)c.Get(Address, "get_default", new { cus_no = cus })["ads_id"]);
            // Exactly one row may carry is_default "1" after the move.
            var defaults = c.Get(Address, "get_all", new { cus_no = cus })["datas"].Where(a => (string)a["is_default"] == "1");
            Assert.Equal(a3, (int)Assert.Single(defaults)["ads_id"]);

            // another customer's address is refused and the default stays
            Error("400", "地址不存在！", c.Get(Address, "set_default", new { ads_id = foreign, cus_no = cus }));
            // The refused call left B001's default where it was.
            Assert.Equal(a3.ToString(), (string)c.Get(Address, "get_default", new { cus_no = cus })["ads_id"]);
            // The foreign address is A001's only one and still its default.
            Assert.Equal(foreign.ToString(), (string)Other().Get(Address, "get_default", new { cus_no = other })["ads_id"]);
        }

        // ---------------------------------------------------------------- B14 banners

        [Fact]
        public void B14_banners_of_a_type_and_the_goods_of_one_with_their_prices()
        {
            // Banner calls need no login.
            var c = new Client();
            var list = c.Get("b2b/mina/ad", "get_list", new { ad_type = "B" })["data"];
            // Sorted on the test side, so the server's order does not matter.
            Assert.Equal(new[] { "B01", "B02" }, list.Select(a => (string)a["ad_id"]).OrderBy(x => x));
            // title_img comes back as a full URL ending in the stored image path.
            Assert.EndsWith("/From/Image/ad/b01.jpg", (string)list.First(a => (string)a["ad_id"] == "B01")["title_img"]);

            var ad = c.Get("b2b/mina/ad", "select", new { ad_id = "B01" });
            Assert.Equal("乙冬季蔬菜", (string)ad["ad_name"]);
            // Sorted by goods id so that goods[0] is B0001.
            var goods = ad["datas"].OrderBy(g => (string)g["goods_id"]).ToList();
            Assert.Equal(new[] { "B0001", "B0002" }, goods.Select(g => (string)g["goods_id"]));
            // prices is a comma-joined string of two values, "2.8,2.5" for B0001.
            Assert.Equal("2.8,2.5", (string)goods[0]["prices"]);
            Assert.EndsWith("/From/Image/b0001.jpg", (string)goods[0]["small_img_full_url"]);
            Assert.Equal("78,76", (string)Assert.Single(c.Get("b2b/mina/ad", "select", new { ad_id = "B02" })["datas"])["prices"]);
            // Each detail image is returned as Client.Base plus "/From/Image/" plus its stored
            // path, and the images are joined with a comma.
            string img = Client.Base + "/From/Image/";
            Assert.Equal(img + "ad/b01d.jpg," + img + "ad/b01e.jpg", (string)ad["detail_img"]);
            // An unknown ad id is refused with 400.
            Error("400", "广告不存在！", c.Get("b2b/mina/ad", "select", new { ad_id = "B99" }));

        }

        // ---------------------------------------------------------------- B15 feedback

        [Fact]
        public void B15_feedback_is_added_and_listed_by_page_for_the_logged_in_customer()
        {
            var c = Customer();
            // pageSize 1 is enough because only the total is read.
            int before = (int)c.Get("b2b/mina/advice", "get_list", new { pageIndex = 1, pageSize = 1 })["total"];
            // The tag is appended to each text so this run's rows can be found among earlier ones.
            string tag = Tag();
            foreach (var ask in new[] { "白菜不新鲜", "希望早点送货", "包子很好" })
                Ok(c.Get("b2b/mina/advice", "add", new { use_ask = ask + tag }));

            var all = c.Get("b2b/mina/advice", "get_list", new { pageIndex = 1, pageSize = 100 });
            // The total grows by exactly 3, provided nothing else adds feedback during the test.
            Assert.Equal(before + 3, (int)all["total"]);
            // openid matches the open_id given at login in Customer.
            Assert.Equal(3, all["datas"].Count(a => ((string)a["use_ask"]).EndsWith(tag) && (string)a["openid"] == "oB001"));
            var page2 = c.Get("b2b/mina/advice", "get_list", new { pageIndex = 2, pageSize = 2 })["datas"];
            // Page 2 of size 2 must hold the 3rd and 4th rows of the single large page; this needs
            // both queries to use the same order.
            Assert.Equal(all["datas"].Skip(2).Take(2).Select(a => (string)a["av_id"]), page2.Select(a => (string)a["av_id"]));

            // Adding feedback without a token gets 401.
            Error("401", "登录已失效", new Client().Get("b2b/mina/advice", "add", new { use_ask = "x" }));
        }

        // ---------------------------------------------------------------- B16 recipes, B17 menu bookings

        static string Lines(params object[] lines) => new JObject { ["datas"] = JArray.FromObject(lines) }.ToString();

        /// <summary>
        /// The recipe is looked up again by its name to learn its number; Assert.Single needs that
        /// name to be unique, which the tagged names provide.
        /// </summary>
        static string AddFormula(Client c, string name, string json)
        {
            // json carries the string Lines builds, an object whose "datas" array holds the lines.
            Ok(c.Post(Formula, "add_formula", new { formula_name = name, price = 38, formula_type = "热菜", formula_pro = "炖", json }));
            return (string)Assert.Single(c.Get(Formula, "get_formula_list", new { keyword = name })["datas"])["formula_no"];
        }

        [Fact]
        public void B16_recipes_are_added_listed_changed_and_deleted()
        {
            var c = Customer();
            // Every recipe in this test is named from this tag, so keyword searches see only
            // these.
            string tag = "乙" + Tag();
            // One line is in 斤 and one is in g, so that unit_factor can be compared below.
            string f1 = AddFormula(c, tag + "白菜炖牛肉", Lines(new { item_no = "B0001", qty = 2, price = 2.5, unit_no = "斤" }, new { item_no = "B0003", qty = 500, price = 76, unit_no = "g" }));
            string f2 = AddFormula(c, tag + "包子", Lines(new { item_no = "B0002", qty = 4, price = 1.5, unit_no = "个" }));
            // Recipe numbers are fixed-width numeric strings handed out in sequence; if f1 were
            // "0000123", f2 would have to be "0000124".
            Assert.Equal(f1.Length, f2.Length);
            Assert.Equal(int.Parse(f1) + 1, int.Parse(f2));

            var list = c.Get(Formula, "get_formula_list", new { keyword = tag });
            // total comes back as a string.
            Assert.Equal("2", (string)list["total"]);
            // material_name joins item name, quantity and unit for each line, ending each with
            // ';'.
            Assert.Equal("乙白菜2斤;乙牛肉500g;", (string)list["datas"].Single(f => (string)f["formula_no"] == f1)["material_name"]);
            // grams of an item kept in KG count a thousandth
            var detail = c.Get(Formula, "get_formula_detail", new { formula_no = f1 })["datas"];
            // The factors come in the order the lines were added.
            Assert.Equal(new[] { 1m, 1000m }, detail.Select(d => (decimal)d["unit_factor"]));

            // The update replaces the whole set of lines: afterwards only the two new lines
            // remain, not the old one as well.
            Ok(c.Post(Formula, "upd_formula", new { formula_no = f2, formula_name = tag + "包子双拼", price = 12, formula_type = "主食", formula_pro = "蒸",
                json = Lines(new { item_no = "B0002", qty = 6, price = 1.5, unit_no = "个" }, new { item_no = "B0001", qty = 1, price = 2.5, unit_no = "斤" }) }));
            detail = c.Get(Formula, "get_formula_detail", new { formula_no = f2 })["datas"];
            // qty is a decimal and is cast to int for compact labels; 6.0 gives "乙包子6".
            Assert.Equal(new[] { "乙包子6", "乙白菜1" }, detail.Select(d => (string)d["item_name"] + (int)(decimal)d["qty"]));

            // Deleting removes both the recipe and its detail lines, as the next three lines
            // check.
            Ok(c.Get(Formula, "del_formula", new { formula_no = f1 }));
            var left = c.Get(Formula, "get_formula_list", new { keyword = tag })["datas"];
            Assert.Equal(tag + "包子双拼", (string)Assert.Single(left)["formula_name"]);
            Assert.Empty(c.Get(Formula, "get_formula_detail", new { formula_no = f1 })["datas"]);

            // A recipe with no lines is refused with 500.
            Error("500", "菜谱物料不能为空", c.Post(Formula, "add_formula", new { formula_name = tag, price = 1, formula_type = "x", formula_pro = "x", json = Lines() }));
        }

        /// <summary>
        /// Gives the same day as both bounds with an empty keyword, which lists that one day's
        /// bookings.
        /// </summary>
        static JToken Bookings(Client c, string day) => c.Get(Formula, "get_menu_order_list", new { keyword = "", date1 = day, date2 = day })["datas"];

        /// <summary>
        /// Books one recipe for B001 on a single day, then reads that day back; Assert.Single
        /// depends on a later booking for the same day replacing an earlier one.
        /// </summary>
        static string Book(Client c, string day, string formula_no, int qty)
        {
            // The action name is spelled add_memu_order.
            Ok(c.Post(Formula, "add_memu_order", new { supcust_no = "B001", use_date1 = day, use_date2 = day,
                json = Lines(new { formula_no, qty, menu_type = "午餐", use_type = "堂食" }) }));
            return (string)Assert.Single(Bookings(c, day))["sheet_no"];
        }

        [Fact]
        public void B17_menu_bookings_are_added_listed_changed_and_deleted()
        {
            var c = Customer();
            string f = AddFormula(c, "乙" + Tag() + "菜", Lines(new { item_no = "B0001", qty = 1, price = 2.5, unit_no = "斤" }));
            // Each booking is on its own day, far from any real use, so the one-day lists see only
            // these.
            string s1 = Book(c, "2031-01-10", f, 10), s2 = Book(c, "2031-01-11", f, 5);
            // Sheet numbers begin with "CD00".
            Assert.StartsWith("CD00", s1);
            var range = c.Get(Formula, "get_menu_order_list", new { keyword = "", date1 = "2031-01-10", date2 = "2031-01-11" });
            Assert.Equal("2", (string)range["total"]);
            // A range spanning both days lists the later booking first.
            Assert.Equal(new[] { s2, s1 }, range["datas"].Select(b => (string)b["sheet_no"]));
            // A keyword with empty date bounds finds a booking by its sheet number.
            Assert.Equal(s1, (string)Assert.Single(c.Get(Formula, "get_menu_order_list", new { keyword = s1, date1 = "", date2 = "" })["datas"])["sheet_no"]);

            // The update moves the dates and replaces the single line with two lines.
            Ok(c.Post(Formula, "upd_menu_order", new { sheet_no = s2, supcust_no = "B001", use_date1 = "2031-01-12", use_date2 = "2031-01-13",
                json = Lines(new { formula_no = f, qty = 3, menu_type = "晚餐", use_type = "外带" }, new { formula_no = f, qty = 1, menu_type = "早餐", use_type = "堂食" }) }));
            var got = c.Get(Formula, "get_menu_order", new { sheet_no = s2 });
            // use_date1 comes back with a midnight time part added.
            Assert.Equal("2031-01-12 00:00:00", (string)Assert.Single(got["datas"])["use_date1"]);
            // Lines come back in the order they were posted.
            Assert.Equal(new[] { "晚餐3", "早餐1" }, got["lines"].Select(l => (string)l["menu_type"] + (int)(decimal)l["qty"]));

            // Deleting removes the booking from its day's list and also removes its lines.
            Ok(c.Get(Formula, "del_menu_order", new { sheet_no = s1 }));
            Assert.Empty(Bookings(c, "2031-01-10"));
            Assert.Empty(c.Get(Formula, "get_menu_order", new { sheet_no = s1 })["lines"]);

            // A booking with no dishes is refused with 500.
            Error("500", "菜品不能为空", c.Post(Formula, "add_memu_order", new { supcust_no = "B001", use_date1 = "2031-01-14", use_date2 = "2031-01-14", json = Lines() }));
        }

        [Fact]
        public void A_second_booking_for_the_same_day_replaces_the_first()
        {
            var c = Customer();
            string f = AddFormula(c, "乙" + Tag() + "菜", Lines(new { item_no = "B0002", qty = 2, price = 1.5, unit_no = "个" }));
            // Both bookings use the same day and recipe; only the quantity differs.
            string first = Book(c, "2031-02-01", f, 10);
            string second = Book(c, "2031-02-01", f, 12);
            // The replacement gets a new sheet number; the old sheet's lines are gone.
            Assert.NotEqual(first, second);
            Assert.Empty(c.Get(Formula, "get_menu_order", new { sheet_no = first })["lines"]);
            Assert.Equal(12m, (decimal)Assert.Single(c.Get(Formula, "get_menu_order", new { sheet_no = second })["lines"])["qty"]);
        }

        // ---------------------------------------------------------------- B18 salesman login

        static JObject SalesmanLogin(Client c, string card_id, string md5, string open_id)
            => c.Get(Salesman, "login", new { card_id, vip_pass = md5, is_bind = "1", open_id });

        [Fact]
        public void B18_salesman_binds_by_login_and_unbinds()
        {
            var c = new Client();
            // Before any login this open_id is not bound.
            Assert.Equal("0", (string)c.Get(Salesman, "verify_bind", new { open_id = "oBS01new" })["login_status"]);
            // set_cus_level needs a salesman token.
            Error("401", "登录已失效", c.Get(Salesman, "set_cus_level", new { cus_no = "B001", cus_level = "3" }));

            // by mobile too; the password compares without case
            c.Token = (string)SalesmanLogin(c, "13910000001", "84e6a99977fb1ae3913aed948b0c8d57", "oBS01new")["token"];
            // The login named a mobile number, not a card id, and still yields a token.
            Assert.False(string.IsNullOrEmpty(c.Token));
            var bound = c.Get(Salesman, "verify_bind", new { open_id = "oBS01new" });
            // The binding records the salesman's card id BS01, although the login used the mobile.
            Assert.Equal(("1", "BS01"), ((string)bound["login_status"], (string)bound["card_id"]));
            // Sets customer B001 to level 2 through the salesman session.
            Ok(c.Get(Salesman, "set_cus_level", new { cus_no = "B001", cus_level = "2" }));
            Ok(c.Get("b2b/mina/shopcart", "scan_add", new { goods_no = "6910000000011", qty = 1 }));
            // The cart read in this session prices B0001 at 2.5, the price B12 shows for B001.
            Assert.Equal(2.5m, (decimal)c.Get("b2b/mina/shopcart", "get_all")["datas"].Single(g => (string)g["goods_id"] == "B0001")["price"]); // the level set, not level 1

            // remove_bind answers with the card id it unbound.
            Assert.Equal("BS01", (string)c.Get(Salesman, "remove_bind", new { open_id = "oBS01new" })["card_id"]);
            Assert.Equal("0", (string)c.Get(Salesman, "verify_bind", new { open_id = "oBS01new" })["login_status"]);

            // A wrong password gets an empty token, not an error code.
            Assert.Equal("", (string)SalesmanLogin(new Client(), "BS01", "wrong", "oBS01new")["token"]);
            // BS02 is refused with 400 at login, and its open_id is refused at verify_bind as
            // well.
            Error("400", "账号异常！", SalesmanLogin(new Client(), "BS02", "b69acc07d54f6857d869c179086133b0", "oBS02"));
            Error("400", "账号异常！", c.Get(Salesman, "verify_bind", new { open_id = "oBS02" }));
        }

        [Fact]
        public void Salesman_changes_the_password_with_the_code_sent_by_sms()
        {
            var c = new Client();
            c.Token = (string)SalesmanLogin(c, "BS04", "63ee3c6ed7dfda33118fc9e6c5e572c2", "oBS04")["token"];
            // The code is sent to the salesman's mobile; the test reads it back from the /sms/sent
            // endpoint outside the API.
            Ok(c.Get(Salesman, "send_ver_code"));
            string code = (string)Client.OutsideGet("/sms/sent?mobile=13910000004")["code"];
            Assert.Equal(6, code.Length);

            // Chooses a code certain to differ from the real one: "000001" if the real code is
            // "000000", otherwise "000000".
            Error("400", "验证码错误", c.Get(Salesman, "change_pwd", new { vip_pass = "x", new_vip_pass = "NEWPASS4", ver_code = code == "000000" ? "000001" : "000000" }));
            // With the right code the change goes through, even though vip_pass is only "x".
            Assert.Equal("BS04", (string)c.Get(Salesman, "change_pwd", new { vip_pass = "x", new_vip_pass = "NEWPASS4", ver_code = code })["card_id"]);

            // The new password logs in in lower case, and the old value is refused afterwards.
            Assert.NotEqual("", (string)SalesmanLogin(new Client(), "BS04", "newpass4", "oBS04")["token"]);
            Assert.Equal("", (string)SalesmanLogin(new Client(), "BS04", "63ee3c6ed7dfda33118fc9e6c5e572c2", "oBS04")["token"]);
        }

        // ---------------------------------------------------------------- B19 customers registered by a salesman

        static JObject Apply(string mobile, string idcard, string salesman_id = "BS05")
            => new Client().Get(Salesman, "apply_customer", new { cus_name = "乙新店" + mobile.Substring(7), cus_tel = "0571-1", cus_mobile = mobile, cus_idcard = idcard,
                cus_area = "乙区", contact_addr = "乙路", detail_addr = "乙路1号", cus_email = "b@b.cn", remark = "r", attach_img = "x.jpg", salesman_id });

        [Fact]
        public void B19_salesman_registers_customers_and_lists_them()
        {
            // Registering a customer needs no login; salesman_id links the applicant to BS06.
            Ok(Apply("13910000121", "440304197706058892", "BS06"));
            Ok(Apply("13910000122", "110105900307123", "BS06"));
            var c = new Client();
            c.Token = (string)SalesmanLogin(c, "BS06", "7f42b61751df9ef35b44baaf7725be98", "oBS06")["token"];
            // Sorted by cus_no on the test side; the cus_no values the test expects are the
            // applicants' mobile numbers.
            var list = c.Get(Salesman, "get_cus_list", new { salesman_id = "BS06" })["datas"].OrderBy(x => (string)x["cus_no"]).ToList();
            Assert.Equal(new[] { "13910000121", "13910000122" }, list.Select(x => (string)x["cus_no"]));
            Assert.Equal(("0", "乙区"), ((string)list[0]["status"], (string)list[0]["cus_area"])); // under review
        }

        [Fact]
        public void Apply_customer_checks_the_id_card_and_an_earlier_registration()
        {
            // An 18-character card ending in X is accepted.
            Ok(Apply("13910000131", "11010519850101008X"));
            // This card differs from the one accepted in B19 only in its last digit, and the
            // message repeats the refused number.
            Error("400", "身份证号错误：440304197706058893", Apply("13910000132", "440304197706058893"));
            // a mobile or card under review blocks; a refused registration (status 2) is replaced
            Error("500", "手机或者身份证已注册", Apply("13910000091", "320102198512124568"));
            Error("500", "手机或者身份证已注册", Apply("13910000133", "11010519850101008X"));
            Error("500", "手机或者身份证已注册", Apply("13910000093", "110105199003033451")); // the refused mobile, the card under review
            Ok(Apply("13910000092", "320102198512124568"));
            // Read straight from the table: the status is back to "0", and the name is rebuilt
            // from the last four characters of the mobile, so this mobile gives "乙新店0092".
            var again = Client.Sql("select status, cus_name from tb_customer where mobile = '13910000092'");
            Assert.Equal(("0", "乙新店0092"), ((string)again.Rows[0]["status"], (string)again.Rows[0]["cus_name"]));
        }

        // ---------------------------------------------------------------- B20 salesman reports

        [Fact]
        public void B20_salesman_reports_cover_only_his_customers()
        {
            var c = new Client();
            // Every report action needs a token.
            foreach (var t in new[] { "get_cus_list", "get_cus_sum", "get_cus_balance", "get_cur_order_sum", "get_all_order_sum", "get_last_order_time" })
                Error("401", "登录已失效", c.Get(Salesman, t, new { salesman_id = "BS01" }));
            c.Token = (string)SalesmanLogin(c, "BS01", "84e6a99977fb1ae3913aed948b0c8d57", "oBS01")["token"];
            // BS01 asking for BS03's customers gets 301.
            Error("301", "没有权限", c.Get(Salesman, "get_cus_sum", new { salesman_id = "BS03" }));
            JToken Report(string t) => c.Get(Salesman, t, new { salesman_id = "BS01" })["datas"];

            // amount is kept as a string so that B002's missing sum can be asserted as null.
            var sum = Report("get_cus_sum").ToDictionary(x => (string)x["cus_no"], x => (string)x["amount"]);
            Assert.Equal(new[] { "B001", "B002" }, sum.Keys.OrderBy(k => k));
            Assert.Equal(150m, decimal.Parse(sum["B001"]));
            Assert.Null(sum["B002"]);
            var bal = Report("get_cus_balance").ToDictionary(x => (string)x["cus_no"], x => decimal.Parse((string)x["bal"]));
            // Both balances are negative: -200 for B001 and -50 for B002.
            Assert.Equal((-200m, -50m), (bal["B001"], bal["B002"]));

            var today = Assert.Single(Report("get_cur_order_sum"));
            // Today's row, with 2 orders worth 50 in total, is compared against the test machine's
            // clock, so server and test must agree on the day.
            Assert.Equal((DateTime.Now.ToString("yyyy-MM-dd"), 2, 50m), ((string)today["order_date"], (int)today["order_sum"], (decimal)today["amt_sum"]));
            var months = Report("get_all_order_sum").ToDictionary(x => (string)x["order_date"], x => (int)x["order_sum"]);
            Assert.Equal(2, months.Count);
            // Forty days back always falls in an earlier month, because no month has more than 31
            // days, so the two keys differ: one order then, two this month.
            Assert.Equal((2, 1), (months[DateTime.Now.ToString("yyyy-MM")], months[DateTime.Now.AddDays(-40).ToString("yyyy-MM")]));
            var last = Report("get_last_order_time").ToDictionary(x => (string)x["cus_no"], x => (string)x["last_time"]);
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), last["B001"]);

            string from = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd"), to = DateTime.Now.ToString("yyyy-MM-dd");
            // Covers the last five days for B001; the rows use Chinese column names as their keys.
            var short_ = c.Get(Salesman, "get_no_stock", new { start_time = from, end_time = to, supcust_no = "B001", key = "" })["datas"];
            // Each row gives the goods name followed by the ordered quantity as an int; 6.0
            // becomes "乙白菜6".
            Assert.Equal(new[] { "乙白菜6", "乙包子3" }, short_.Select(x => (string)x["商品名称"] + (int)(decimal)x["订货数量"]));
            // key narrows the rows to goods whose name holds it.
            Assert.Equal("B0002", (string)Assert.Single(c.Get(Salesman, "get_no_stock", new { start_time = from, end_time = to, supcust_no = "B001", key = "包子" })["datas"])["商品编码"]);
            // An end day before the start day is refused with 400.
            Error("400", "结束日期必须大于开始日期", c.Get(Salesman, "get_no_stock", new { start_time = to, end_time = from, supcust_no = "B001", key = "" }));
        }

        // ---------------------------------------------------------------- B21 shop settings

        [Fact]
        public void B21_shop_settings_come_from_merchant_config()
        {
            // Reads one value straight from merchant_config, first row and first column; the key
            // is pasted into the SQL, and only fixed keys are passed here.
            string V(string key) => Client.Sql("select cvalue from merchant_config where ckey = '" + key + "'").Rows[0][0].ToString();
            var c = new Client();
            // Shop settings need no login.
            var fee = c.Get("b2b/mina/merchant", "get_take_fee");
            Ok(fee);
            // Each setting must equal its table value as text.
            Assert.Equal((V("peisong_amt"), V("take_fee"), V("wx_notice")), ((string)fee["peisong_amt"], (string)fee["take_fee"], (string)fee["wx_notice"]));
            var svc = c.Get("b2b/mina/merchant", "get_mer_service");
            Ok(svc);
            Assert.Equal((V("kefu_tel"), V("peisong_tel")), ((string)svc["kefu_tel"], (string)svc["peisong_tel"]));
            // The QR code is returned as a full URL ending in the stored file name.
            Assert.EndsWith("/From/Image/" + V("kefu_qrcode"), (string)svc["full_kefu_qrcode"]);
        }

        // ---------------------------------------------------------------- B22 image upload

        static JObject Upload(string t, byte[] file, params (string, string)[] fields)
        {
            // Builds a multipart form with the file under the field "file" and a fixed file name;
            // a null file leaves that part out so the empty case can be tested.
            var form = new MultipartFormDataContent();
            if (file != null) form.Add(new ByteArrayContent(file), "file", "b2bb.png");
            // Each named field is added as a plain string part.
            foreach (var (k, v) in fields) form.Add(new StringContent(v), k);
            // Sent through Client.Send with no token, so uploads are checked without a login.
            return new Client().Send(new HttpRequestMessage(HttpMethod.Post, Client.Url("b2b/mina/imgser", t)) { Content = form });
        }

        // a red 40 x 30 PNG
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAIAAADRv8uKAAAAK0lEQVR42u3NMQ0AAAgDsCmZfynIQgYcTfo3056IWCwWi8VisVgsFov/xgvk2cL9u/0SgAAAAABJRU5ErkJggg==");

        [Fact]
        public void B22_uploaded_images_are_saved_and_served_at_their_url()
        {
            // A plain HttpClient fetches each served image straight from the URL the reply gave.
            var http = new HttpClient();

            var r = Upload("upload_img", Png);
            Ok(r);
            // img_url ends with img_path.
            Assert.EndsWith((string)r["img_path"], (string)r["img_url"]);
            // The plain upload is served byte for byte as it was sent.
            Assert.Equal(Png, http.GetByteArrayAsync((string)r["img_url"]).Result);

            // Requests a PNG resized to 20 by 10.
            r = Upload("upload_img_with_wh", Png, ("img_type", "png"), ("img_width", "20"), ("img_height", "10"));
            Ok(r);
            Assert.EndsWith(".png", (string)r["img_path"]);
            // A PNG opens with an 8-byte signature followed by the IHDR length and type, 4 bytes
            // each, so the width is in bytes 16 to 19 and the height in 20 to 23; a width of 20
            // reads 00 00 00 14.
            byte[] got = http.GetByteArrayAsync((string)r["img_url"]).Result;
            // width and height of the PNG header, big-endian
            Assert.Equal((20, 10), (got[16] << 24 | got[17] << 16 | got[18] << 8 | got[19], got[20] << 24 | got[21] << 16 | got[22] << 8 | got[23]));

            // A form with no file part is refused with 400.
            Error("400", "图片为空", Upload("upload_img", null));
            // An empty img_type is refused with 400, while a width of 0 below is refused with 500.
            Error("400", "图片格式有误", Upload("upload_img_with_wh", Png, ("img_type", ""), ("img_width", "20"), ("img_height", "10")));
            Error("500", "图片指定宽度不正确", Upload("upload_img_with_wh", Png, ("img_type", "jpg"), ("img_width", "0"), ("img_height", "10")));
        }
    }
}
