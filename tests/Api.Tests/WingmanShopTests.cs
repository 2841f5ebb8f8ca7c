/*
 * Tests the wingman mini-program and H5 coordinator endpoints over HTTP against seeded rows,
 * asserting on both the JSON replies and, through Client.Sql, the tables the calls write. Three
 * static clients log in lazily once and are shared by every test that uses them. Ok and Error turn
 * a reply into an assertion on errId. J flattens rows into pipe-joined strings so a whole row or
 * list compares in one Assert.Equal. Several tests write to the seed (reports, orders, receipts,
 * sign-offs), so their expectations describe the data those calls leave behind.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// wingman W10-W17 and PrivoTro P1-P3 over HTTP, on tests/seed/wingman_shop.sql (key prefix V):
    /// V01 buys for supplier VS01, V02 receives for the shops VC01/VC02, V03 coordinates for VS01.
    /// </summary>
    public class WingmanShopTests
    {
        /// <summary>
        /// Controller route prefixes: each is the first argument of Client.Get or Client.Post, and
        /// the second argument is the action name.
        /// </summary>
        const string Cg = "wingman/mina/cg_ass", Shop = "wingman/mina/shop_ass", Report = "wingman/mina/report", H5 = "h5/cg_ass",
            Qc = "wingman/mina/newcg_ass", F = "wingman/mina/fuhe", I = "wingman/mina/item";

        /// <summary>
        /// Lazy defers the login to the first test that reads Value and reuses its token
        /// afterwards; with the default thread-safety mode, a failing login's exception is cached
        /// and rethrown to every later reader.
        /// </summary>
        static readonly Lazy<Client> buyer = new Lazy<Client>(() => Login("V01", "v01pass"));
        static readonly Lazy<Client> receiver = new Lazy<Client>(() => Login("V02", "v02pass"));
        /// <summary>
        /// The coordinator logs in through the H5 controller and keeps a ctoken in CToken, while
        /// the other two clients keep a token in Token; P2 shows that a fresh client without one is
        /// refused.
        /// </summary>
        static readonly Lazy<Client> coordinator = new Lazy<Client>(() =>
        {
            var c = new Client();
            c.CToken = (string)Ok(c.Get(H5, "login", new { oper_id = "V03", pwd = "v03pass" }))["ctoken"];
            return c;
        });

        static Client Login(string oper_id, string pwd)
        {
            var c = new Client();
            // The openid is derived from the operator id, so V01 sends "oV01".
            c.Token = (string)Ok(c.Get("wingman/mina/oper", "login", new { oper_id, oper_pwd = pwd, openid = "o" + oper_id }))["token"];
            return c;
        }

        static JObject Ok(JObject r)
        {
            // The whole reply is the failure message, so a failed call shows its errId and errMsg;
            // errId is compared as the string "200".
            Assert.True((string)r["errId"] == "200", r.ToString());
            return r;
        }

        static string Error(JObject r)
        {
            // Asserts the call failed and hands back errMsg so the test can compare it with the
            // expected text.
            Assert.NotEqual("200", (string)r["errId"]);
            return (string)r["errMsg"];
        }

        /// <summary>
        /// Checks success before casting, so a failed call reports its error rather than a null
        /// list.
        /// </summary>
        static JArray List(JObject r, string key = "list") => (JArray)Ok(r)[key];

        /// <summary>
        /// Single throws on zero or several matches, so this also asserts the row is unique.
        /// </summary>
        static JToken Row(JArray list, string col, string value) => list.Single(x => (string)x[col] == value);

        /// <summary>
        /// The prefix keeps only seeded rows where an endpoint also returns others; the default
        /// empty prefix keeps every row.
        /// </summary>
        static string[] Col(JArray list, string col, string prefix = "") =>
            list.Select(x => (string)x[col]).Where(x => x.StartsWith(prefix)).ToArray();

        /// <summary>the columns of a row joined by |, numbers as 0.##</summary>
        static string J(JToken row, params string[] cols) => string.Join("|", cols.Select(k =>
            row[k].Type == JTokenType.Float || row[k].Type == JTokenType.Integer ? ((decimal)row[k]).ToString("0.##") : (string)row[k]));

        /// <summary>
        /// One string per row, in the order returned, so list assertions also check ordering;
        /// numbers go through 0.##, e.g. 2.80 becomes "2.8" and 279 stays "279".
        /// </summary>
        static string[] J(JArray list, params string[] cols) => list.Select(x => J(x, cols)).ToArray();

        /// <summary>
        /// Local date as yyyy-MM-dd, e.g. Day(-1) is yesterday, matching the createDate and
        /// date_time columns.
        /// </summary>
        static string Day(int offset = 0) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");

        /// <summary>
        /// First cell of the first row, or null when the query returns nothing; a DBNull cell gives
        /// "".
        /// </summary>
        static string Sql1(string sql)
        {
            var dt = Client.Sql(sql);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Reports a price, sets the base price, then reads the report back as a list head and as a
        /// detail.
        /// </summary>
        [Fact]
        public void W10_prices_reported_from_the_market_are_listed_per_item_with_their_detail()
        {
            var c = buyer.Value;
            // row = 2 caps the search for key V000 at the first two items.
            Assert.Equal(new[] { "V0001", "V0002" }, Col(List(c.Get(Cg, "GetItemList", new { key = "V000", row = 2 })), "item_no"));

            // The model travels as a JSON string field, not as a nested object.
            var model = new JObject { ["item_no"] = "V0005", ["item_name"] = "黄心土豆", ["oper_id"] = "V01", ["newprice"] = 3.4, ["img_url1"] = "p1.jpg", ["latitude"] = "36.1" };
            Ok(c.Post(Cg, "ReportNewPrice", new { model = model.ToString() }));
            Ok(c.Get(Cg, "updateBasePrice", new { item_no = "V0005", basePrice = 2.8 }));
            // The head carries price, base_price and unit_no at the top level beside its list.
            var head = Ok(c.Get(Cg, "GetReportList", new { item_no = "V0005" }));
            Assert.Equal("3|2.8|kg", J(head, "price", "base_price", "unit_no"));
            // Single also asserts exactly one report exists for V0005; its Id opens the detail.
            var detail = Ok(c.Get(Cg, "GetReportDetail", new { report_id = (int)head["list"].Single()["Id"] }));
            // createDate must be today, and the base price set just before appears on the detail.
            Assert.Equal("V0005|采购员小王|3.4|2.8|" + Day() + "|p1.jpg|36.1", J(detail, "item_no", "oper_name", "newprice", "base_price", "createDate", "img_url1", "latitude"));

            // the seeded reports of another item, newest first
            Assert.Equal(new[] { "4.6", "4.2" }, J(List(c.Get(Cg, "GetReportList", new { item_no = "V0002" })), "newprice"));
        }

        /// <summary>
        /// One cashier order must produce a sale sheet for the customer and a purchase sheet for
        /// the operator's supplier, linked line by line.
        /// </summary>
        [Fact]
        public void W11_a_cashier_order_makes_sale_and_purchase_orders_whose_pick_barcodes_are_scanned()
        {
            var c = buyer.Value;
            var items = new JArray(
                new JObject { ["branch_no"] = "VB1", ["item_no"] = "V0003", ["unit_no"] = "kg", ["unit_factor"] = 1, ["sale_price"] = 26, ["sale_qnty"] = 1.5 },
                new JObject { ["branch_no"] = "VB1", ["item_no"] = "V0004", ["unit_no"] = "箱", ["unit_factor"] = 1, ["sale_price"] = 120, ["sale_qnty"] = 2 });
            // The amounts match the lines: 26 × 1.5 = 39 plus 120 × 2 = 240 gives 279.
            Ok(c.Post(Cg, "AddOrder", new { cust_no = "VC02", pay_way = "cash", trans_no = "VT1", inout_amount = 279, total_amount = 279, discount = 0, list = items.ToString() }));

            // the sale order (customer) and the purchase order (the operator's supplier) share pick barcodes and batches
            var ss = Sql1("select sheet_no from co_t_order_main where trans_no = 'S' and sup_no = 'VC02' and memo = '加单'");
            // The sale sheet number begins with SS00 and today's yyMMdd.
            Assert.StartsWith("SS00" + DateTime.Today.ToString("yyMMdd"), ss);
            // min picks one sheet should several purchase sheets match the filter.
            var po = Sql1("select min(sheet_no) from co_t_order_main where trans_no = 'P' and sup_no = 'VS01' and memo = '加单' and total_amount = 279");
            // The loop below relies on the descending order putting the sale sheet's two lines at
            // 0 and 1 and the purchase lines at 2 and 3.
            var lines = Client.Sql($"select pick_barcode, batch_num from co_t_order_child where sheet_no in ('{ss}', '{po}') order by sheet_no desc, sheet_sort").Rows;
            Assert.Equal(4, lines.Count);
            for (int i = 0; i < 2; i++)
            {
                // A sale line's pick barcode is the sheet number's last ten characters followed by
                // 00 and the line number, e.g. those ten characters plus "001" for the first line.
                Assert.Equal(ss.Substring(ss.Length - 10) + "00" + (i + 1), lines[i][0]);
                // The purchase line at i + 2 repeats that barcode, and its batch is the sale sheet
                // number plus "-001" or "-002".
                Assert.Equal(lines[i][0] + "|" + ss + "-00" + (i + 1), lines[i + 2][0] + "|" + lines[i + 2][1]);
            }

            // Each weighing task created for the sale sheet is scanned by its barcode, which fills
            // ot_weighing.
            foreach (DataRow t in Client.Sql($"select barcode from ot_weighing_task where req_sheet_no = '{ss}'").Rows)
                Ok(c.Get(Cg, "ScanOrder", new { pick_barcode = t[0] }));
            var weighed = Client.Sql($"select flow_id, item_no, need_qty, sup_no, rec_code, oper_id from ot_weighing where req_sheet_no = '{ss}' order by req_sheet_sort").Rows;
            // Each weighed line records the item, the needed quantity, the supplier VS01, the
            // receiving customer VC02 and the scanning operator.
            Assert.Equal(new[] { "V0003|1.5|VS01|VC02|V01", "V0004|2|VS01|VC02|V01" },
                weighed.Cast<DataRow>().Select(r => $"{r[1]}|{(decimal)r[2]:0.##}|{r[3]}|{r[4]}|{r[5]}"));
            // The two weighed lines get distinct flow ids.
            Assert.NotEqual(weighed[0][0], weighed[1][0]);
            // An unknown pick barcode is refused with an error message.
            Assert.Equal("条码异常", Error(c.Get(Cg, "ScanOrder", new { pick_barcode = "V-no-such" })));

            // lines of two branches: each branch's sheets carry their own lines' total
            var two = new JArray(
                new JObject { ["branch_no"] = "VB1", ["item_no"] = "V0003", ["unit_no"] = "kg", ["unit_factor"] = 1, ["sale_price"] = 26, ["sale_qnty"] = 1 },
                new JObject { ["branch_no"] = "VB2", ["item_no"] = "V0004", ["unit_no"] = "箱", ["unit_factor"] = 1, ["sale_price"] = 120, ["sale_qnty"] = 1 });
            // 26 × 1 + 120 × 1 = 146, but the lines are in branches VB1 and VB2.
            Ok(c.Post(Cg, "AddOrder", new { cust_no = "VC01", pay_way = "cash", trans_no = "VT2", inout_amount = 146, total_amount = 146, discount = 0, list = two.ToString() }));
            // Each branch gets its own P and S sheet carrying only its line's total: 26 for VB1,
            // 120 for VB2.
            Assert.Equal(new[] { "P|VB1|26", "P|VB2|120", "S|VB1|26", "S|VB2|120" }, Client.Sql("select trans_no, branch_no, total_amount from co_t_order_main where memo = '加单' and (sup_no = 'VC01' or total_amount in (26, 120)) order by trans_no, branch_no")
                .Rows.Cast<DataRow>().Select(r => $"{r[0]}|{r[1]}|{(decimal)r[2]:0.##}"));
        }

        /// <summary>
        /// Covers the receiving shop's side: listing, line details, scanned counts, short
        /// deliveries and signing.
        /// </summary>
        [Fact]
        public void W12_the_shop_lists_its_delivery_notes_checks_them_and_signs()
        {
            var c = receiver.Value;
            // The VSS prefix keeps the seeded sheets; sorting makes the check independent of the
            // returned order.
            var sheets = Col(List(c.Get(Shop, "GetSaleSheet", new { start_time = Day(), end_time = Day() })), "sheet_no", "VSS");
            Assert.Equal(new[] { "VSS01", "VSS02", "VSS03", "VSS04", "VSS05" }, sheets.OrderBy(x => x));

            // The keyword narrows the lines by item name, and the lines come back under "data".
            Assert.Equal(new[] { "V0002|3" }, J(List(c.Get(Shop, "GetSaleSheetDetail", new { sheet_no = "VSS01", keyword = "菠菜" }), "data"), "item_no", "real_qnty"));
            // Several sheets are posted as an array and their lines come back in one list, sheet
            // by sheet.
            var both = List(c.Post(Shop, "GetSaleSheetDetails", new { sheet_no = new[] { "VSS01", "VSS05" } }));
            Assert.Equal(new[] { "VSS01|V0001", "VSS01|V0002", "VSS05|V0001", "VSS05|V0002" }, J(both, "sheet_no", "item_no"));
            // The first line carries its barcodes joined by commas.
            Assert.Equal("V6900001,V6900011", (string)both[0]["barcodes"]);

            // a line scanned back: sent 5, counted 4; a line found short on arrival
            Assert.Equal("1|有差异", J(Ok(c.Get(Shop, "ShopVer", new { sheet_no = "VSS01", barcode = "V6900001", real_qty = 4 })), "sale_qty", "errMsg"));
            // Sent 3, received 2.5, so a difference of 0.5 is written with the supplier and the
            // photo.
            Ok(c.Get(Shop, "Out", new { sheet_no = "VSS01", barcode = "V6900002", img_url = "d.jpg", out_qty = 3, real_qty = 2.5 }));
            var diff = Client.Sql("select sup_no, diff_qty, img_url from co_t_store_accept_diff where barcode = 'V6900002'").Rows[0];
            Assert.Equal("VS01|0.5|d.jpg", $"{diff[0]}|{(decimal)diff[1]:0.##}|{diff[2]}");

            // flag is 0 before any sign-off.
            Assert.Equal(0, (int)Ok(c.Get(Shop, "GetSaleSheetDetail", new { sheet_no = "VSS06", keyword = "" }))["flag"]);
            Ok(c.Get(Shop, "SignForSheet", new { sheet_no = "VSS06" }));
            // Signing again still succeeds, and the flag afterwards is 1, not 2.
            Ok(c.Get(Shop, "SignForSheet", new { sheet_no = "VSS06" }));
            Assert.Equal(1, (int)Ok(c.Get(Shop, "GetSaleSheetDetail", new { sheet_no = "VSS06", keyword = "" }))["flag"]);
            // An unknown sheet number is refused.
            Assert.Equal("单号不存在", Error(c.Get(Shop, "SignForSheet", new { sheet_no = "V-none" })));
        }

        /// <summary>each line's received quantity, and the number of sign-offs</summary>
        static string Received(string sheet_no)
        {
            // E.g. "V0001|4.5,V0002|3 signed 1" for a sheet whose first line was recounted and
            // which was signed.
            var r = Ok(receiver.Value.Get(Shop, "GetSaleSheetDetail", new { sheet_no, keyword = "" }));
            return string.Join(",", J((JArray)r["data"], "item_no", "real_qnty")) + " signed " + r["flag"];
        }

        /// <summary>
        /// int.Parse throws when the line does not exist, because Sql1 then returns null.
        /// </summary>
        static int Flow(string sheet_no, string item_no) => int.Parse(Sql1($"select flow_id from sm_t_salesheet_detail where sheet_no = '{sheet_no}' and item_no = '{item_no}'"));

        [Fact]
        public void Received_quantities_replace_the_sent_ones_line_by_line_and_receiving_a_whole_sheet_signs_it()
        {
            // Three ways of entering received quantities, on three separate seeded sheets.
            var c = receiver.Value;
            // a whole sheet: the counted line changes, the other keeps what was sent, the sheet is signed
            Ok(c.Post(Shop, "ModifItemQtyRange", new { sheet_no = "VSS03", voucher_no = "VV03", list = new[] { new { flow_id = Flow("VSS03", "V0001"), ret_qnty = 4.5 } } }));
            // Only V0001 changed to 4.5; V0002 keeps the 3 sent, and the sheet is signed.
            Assert.Equal("V0001|4.5,V0002|3 signed 1", Received("VSS03"));

            // several sheets: each is signed and keeps the photo
            Ok(c.Post(Shop, "ModifItemQtyRange2", new { sheet_no = new[] { "VSS04", "VSS05" }, img_url = "r.jpg",
                list = new[] { new { flow_id = Flow("VSS05", "V0002"), sheet_no = "VSS05", ret_qnty = 2 } } }));
            // VSS05's V0002 is now 2 and the sheet is signed.
            Assert.Equal("V0001|5,V0002|2 signed 1", Received("VSS05"));
            // VSS04 had no lines in the list, so it keeps every sent quantity but is still signed.
            Assert.Equal("V0001|5,V0002|3 signed 1", Received("VSS04"));
            // The photo is stored once per sheet: two rows for the two sheets.
            Assert.Equal("2", Sql1("select count(*) from sm_t_salesheet_recpay_img where img_url = 'r.jpg' and sheet_no in ('VSS04', 'VSS05')"));

            // one line at a time: a second count of a line replaces the first, and nothing is signed
            Ok(c.Get(Shop, "ModifItemQty", new { flow_id = Flow("VSS02", "V0001"), sale_qnty = 4 }));
            // The second count of the same line replaces 4 with 3.5.
            Ok(c.Get(Shop, "ModifItemQty", new { flow_id = Flow("VSS02", "V0001"), sale_qnty = 3.5 }));
            Ok(c.Get(Shop, "ModifItemQty", new { flow_id = Flow("VSS02", "V0002"), sale_qnty = 2 }));
            Assert.Equal("V0001|3.5,V0002|2 signed 0", Received("VSS02"));
            // The three calls leave a single receipt head for VSS02.
            Assert.Equal("1", Sql1("select count(*) from sm_t_salesheet_recpay_main where sheet_no = 'VSS02'"));
            // A flow id with no line is refused.
            Assert.Equal("当前id无效", Error(c.Get(Shop, "ModifItemQty", new { flow_id = 999999, sale_qnty = 1 })));
        }

        [Fact]
        public void W13_an_inspection_of_an_order_line_is_recorded_and_shown_on_the_order()
        {
            var c = buyer.Value;
            // Before the inspection neither line of VQC01 is checked.
            Assert.Equal(new[] { "V0001|0", "V0002|0" }, J(List(c.Get(Qc, "GetPreItemDetail", new { sheet_no = "VQC01" })), "item_no", "is_check"));
            // Unlike W10, the model is posted as a nested object.
            Ok(c.Post(Qc, "CheckMass", new { model = new { sheet_no = "VQC01", item_no = "V0001", mark = "叶片发黄", img_url1 = "q1.jpg" } }));
            // The rates fit the quantities: 2 of 12 checked is 16.67%, and 0.5 of 2 unqualified is
            // 25%.
            Ok(c.Post(Qc, "CheckMassDetail", new { model = new { sheet_no = "VQC01", item_no = "V0001", cg_qty = 12, unit_no = "kg", check_qty = 2, check_rate = 16.67, unqualified_qty = 0.5, unqualified_rate = 25 } }));

            // Only the inspected line turns is_check to 1 and takes the detail's figures; the
            // other stays at zeros.
            Assert.Equal(new[] { "V0001|1|2|0.5|25", "V0002|0|0|0|0" },
                J(List(c.Get(Qc, "GetPreItemDetail", new { sheet_no = "VQC01" })), "item_no", "is_check", "check_qty", "unqualified_qty", "unqualified_rate"));
            // The inspection is listed with its mark, the operator's name and the check rate from
            // the detail.
            Assert.Equal(new[] { "V0001|叶片发黄|采购员小王|16.67" }, J(List(c.Get(Qc, "GetCheckMass", new { sheet_no = "VQC01", row = 10 })), "item_no", "mark", "oper_name", "check_rate"));
            // An inspection with an empty item_no fails.
            Assert.Equal("失败", Error(c.Post(Qc, "CheckMass", new { model = new { sheet_no = "VQC01", item_no = "" } })));
        }

        [Fact]
        public void W14_recheck_batches_show_their_differences_and_take_rechecks_and_baskets()
        {
            var c = buyer.Value;
            // datarow = 1 returns a single recheck batch with its out date.
            Assert.Equal(new[] { "BC20240307-1|2024-03-07" }, J(List(c.Get(F, "GetBc_no", new { datarow = 1 })), "bc_no", "out_date"));
            // The customers of one batch, then the items of customer C002 in it.
            Assert.Equal(new[] { "C001", "C002" }, Col(List(c.Get(F, "GetCustList", new { bc_no = "BC20240306-1", cust_no = "", datarow = 10 })), "cust_no"));
            Assert.Equal(new[] { "100201" }, Col(List(c.Get(F, "GetIteminCust", new { bc_no = "BC20240306-1", cust_no = "C002" })), "item_no"));
            // Items of class 01 in a batch, paired with the receiving customer.
            Assert.Equal(new[] { "C001|100201", "C003|100102" }, J(List(c.Get(F, "GetIteminClass", new { bc_no = "BC20240307-1", item_class = "01", cust_no = "" })), "rec_code", "item_no"));

            var check = new JObject { ["bc_no"] = "BC20240307-1", ["rec_code"] = "C003", ["item_no"] = "100102", ["need_qty"] = 12, ["qty"] = 11.2, ["check_qty"] = 11.5, ["status"] = "1", ["oper_id"] = "V01" };
            // The recheck goes up as the JSON string of a single object.
            Ok(c.Post(F, "Uploadfuhedetails", new { list = check.ToString() }));
            // The recheck flow of C003 shows the checked quantity and who checked it.
            Assert.Equal(new[] { "100102|11.5|V01" }, J(List(c.Get(F, "GetCheckFlow", new { bc_no = "BC20240307-1", cust_no = "C003" })), "item_no", "check_qty", "oper_id"));

            Assert.Equal(new[] { "1", "2", "3" }, Col(List(c.Get(F, "GetBasketType")), "basket_type"));
            // A random trans_no gives each run its own basket record.
            var trans_no = "V" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var basket = new JObject { ["trans_no"] = trans_no, ["sup_no"] = "VS01", ["basket_type"] = 2, ["basket_count"] = 5 };
            Ok(c.Post(F, "UploaDbasketdetails", new { list = basket.ToString() }));
            basket["basket_count"] = 7;
            // The second upload goes to the action spelled UploadBasketdetails, with the same
            // trans_no and a count of 7.
            Ok(c.Post(F, "UploadBasketdetails", new { list = basket.ToString() }));
        }

        [Fact]
        public void W15_sales_reports_rank_customers_items_and_quiet_customers()
        {
            var c = buyer.Value;
            // datarow = 1000 makes the list long enough to hold VC11, and Row asserts it appears
            // once.
            Assert.Equal("33", J(Row(List(c.Get(Report, "GetSaleSummary", new { date_time = "today", datarow = 1000 })), "supcust_no", "VC11"), "cost_price_detail"));
            var best = Ok(c.Get(Report, "GetBestItemInfo", new { date_time = "today", datarow = 10, key = "胶州大白菜" }));
            // The head's totals equal those of the single matching item.
            Assert.Equal("40|100|40|100", J(best, "s_qty", "s_price") + "|" + J(best["list"].Single(), "s_qty", "s_price"));
            // a shorter list holds the best sellers
            var items = List(c.Get(Report, "GetBestItemInfo", new { date_time = "yesterday", datarow = 1000, key = "" }));
            // With datarow = 1 the list holds exactly the first row of the full list.
            Assert.Equal(J(items[0], "item_name", "s_qty"), J(List(c.Get(Report, "GetBestItemInfo", new { date_time = "yesterday", datarow = 1, key = "" })).Single(), "item_name", "s_qty"));

            // The head's should field sits beside the per-customer list.
            var cus = Ok(c.Get(Report, "GetCusSummary", new { date_time = "today", datarow = 10 }));
            Assert.Equal("98|33", J(Row((JArray)cus["list"], "cust_no", "VC01"), "cost_price_detail") + "|" + J(Row((JArray)cus["list"], "cust_no", "VC11"), "cost_price_detail"));
            Assert.Equal(23m, decimal.Parse((string)cus["should"])); // VC11's 33 less 10 paid today

            // A large datarow returns every quiet customer.
            var quiet = List(c.Get(Report, "GetNoBusinessConcat", new { datarow = 100000 }));
            // A customer last served yesterday has been quiet for 1 day.
            Assert.Equal(Day(-1) + "|1", J(Row(quiet, "sup_name", "昨日客户乙"), "date_time", "no_busi_days"));
            Assert.Equal("370", (string)Row(quiet, "sup_name", "年前客户戊")["no_busi_days"]);
            // a shorter list holds the customers longest without an order: those never served, then the oldest
            int never = quiet.Count(x => (string)x["date_time"] == "-");
            // yyyy-MM-dd sorts correctly as ordinal text, so the earliest date is the oldest; with
            // 3 never served, datarow = 4 ends on that oldest customer.
            Assert.Equal(quiet.Select(x => (string)x["date_time"]).Where(x => x != "-").OrderBy(x => x, StringComparer.Ordinal).First(),
                (string)List(c.Get(Report, "GetNoBusinessConcat", new { datarow = never + 1 })).Last()["date_time"]);

            var sheets = List(c.Get(Report, "GetSaleSheet", new { start_time = Day(-30), end_time = Day(), key = "VC1", datarow = 10 }));
            // Key VC1 selects the three seeded VSR sheets from the last 30 days.
            Assert.Equal(new[] { "VSR11", "VSR12", "VSR13" }, Col(sheets, "sheet_no").OrderBy(x => x));
            // A date_time other than the accepted ones is refused.
            Assert.Equal("时间类型不存在", Error(c.Get(Report, "GetSaleSummary", new { date_time = "week", datarow = 10 })));
        }

        [Fact]
        public void W15_purchase_stock_and_loss_reports_sum_their_sheets()
        {
            var c = buyer.Value;
            var sup = Ok(c.Get(Report, "GetSupSummary", new { date_time = "today", datarow = 10, key = "VS0" }));
            // The totals add up the list below: cost 72 + 40.25 = 112.25 and should 0 + 20 = 20.
            Assert.Equal("112.25|20", J(sup, "cost", "should"));
            // VS02 is returned before VS01.
            Assert.Equal(new[] { "VS02|72|0", "VS01|40.25|20" }, J((JArray)sup["list"], "supcust_no", "sub_amount_detail", "should_amount_detail"));

            // The stock list keeps items with zero stock.
            Assert.Equal(new[] { "V01-1|100|200", "V01-2|50|175", "V01-3|0|0" }, J(List(c.Get(Report, "GetStockList", new { item_clsno = "V1", datarow = 10, key = "" })), "item_subno", "stock_qty", "stock_amt"));
            var cls = Col(List(c.Get(Report, "GetItemCls")), "item_clsno");
            // The class list includes an empty class number besides V1 and V2.
            Assert.Equal(new[] { "", "V1", "V2" }, cls.Where(x => x == "" || x.StartsWith("V")));

            var mach = List(c.Get(Report, "GetMachLoss", new { begin = Day(-30), end = Day(), datarow = 100 }));
            // The expected figures fit cc_lv = cc_qty / (ll_qty − tl_qty) × 100 and sh_lv = 100 −
            // cc_lv: 8 / (12 − 10) gives 400 and −300, and for V0003 4 / 5 gives 80 and 20.
            Assert.Equal("8|12|10|400|-300", J(Row(mach, "item_no", "V0005"), "cc_qty", "ll_qty", "tl_qty", "cc_lv", "sh_lv"));
            Assert.Equal("4|5|0|80|20", J(Row(mach, "item_no", "V0003"), "cc_qty", "ll_qty", "tl_qty", "cc_lv", "sh_lv"));

            // loss_qty is ordered less received and loss_rate is its share of the order: 6 − 4.5 =
            // 1.5 is 25% of 6, and 0.5 is 5% of 10. datarow = 2 keeps two rows, V0005 first.
            Assert.Equal(new[] { "V0005|6|4.5|1.5|25|3.75", "V0001|10|9.5|0.5|5|1" }, J(List(c.Get(Report, "GetInOrderLoss",
                new { begin = Day(-30), end = Day(), supcust_no = "VS01", key = "", datarow = 2 })), "item_no", "order_qty", "in_qty", "loss_qty", "loss_rate", "loss_amt"));
            var order = List(c.Get(Report, "GetOrderLoss", new { begin = Day(-30), end = Day(), datarow = 1000 }));
            // Rows are filtered to the seeded V sheets and rewrapped in a JArray because J takes
            // one.
            Assert.Equal(new[] { "VOL01|V01-1|1.5", "VOL01|V01-2|0.5" }, J(new JArray(order.Where(x => ((string)x["sheet_no"]).StartsWith("V"))), "sheet_no", "item_subno", "cg_loss"));
        }

        [Fact]
        public void W16_the_catalogue_shows_the_suppliers_bound_items_by_class_and_searches()
        {
            var c = buyer.Value;
            // Each class of the supplier's items with its item count.
            Assert.Equal(new[] { "V1|2", "V2|1" }, J(List(c.Get(I, "GetAllItemCls"), "data"), "item_clsno", "item_count"));
            Assert.Equal(new[] { "V0001", "V0002" }, Col(List(c.Get(I, "GetItem", new { item_clsno = "V1" }), "data"), "item_no"));
            Assert.Equal(new[] { "肉类|丰收肉禽公司|26" }, J(List(c.Get(I, "GetItemDetail", new { item_no = "V0003" }), "model"), "item_clsname", "sup_name", "price"));
            Assert.Equal(new[] { "V0001", "V0002" }, Col(List(c.Get(I, "GetItemList", new { key = "V000", size = 2 })), "item_no"));
            // Asking for up to 5 customers matching VC0 returns the three that exist.
            Assert.Equal(new[] { "VC01", "VC02", "VC09" }, Col(List(c.Get(I, "GetCustList", new { key = "VC0", size = 5 })), "supcust_no"));
            // The supplier's bound items, in item order.
            Assert.Equal(new[] { "V0001", "V0002", "V0003" }, Col(List(c.Get(I, "GetSupItem")), "item_no"));
        }

        [Fact]
        public void W17_a_print_template_comes_back_line_by_line()
        {
            var c = buyer.Value;
            // The template comes back one content line per row, placeholders still in braces.
            Assert.Equal(new[] { "{sheet_no}", "{item_name} {qty}" }, Col(List(c.Get("wingman/mina/print", "GetTemplate", new { id = "V-T1" }), "datas"), "content"));
        }

        [Fact]
        public void P1_a_coordinator_logs_in_with_the_stored_md5_of_the_password()
        {
            // A fresh client, so the login is exercised anew rather than through the cached
            // coordinator.
            var c = new Client();
            var r = Ok(c.Get(H5, "login", new { oper_id = "V03", pwd = "v03pass" }));
            Assert.Equal("V03|协调员老李", J(r, "oper_id", "oper_name"));
            // A wrong password is refused.
            Assert.Equal("密码不正确", Error(c.Get(H5, "login", new { oper_id = "V03", pwd = "v03" })));
        }

        /// <summary>
        /// The query for the last 30 days through today, with a search key, optional type and
        /// paging.
        /// </summary>
        static object Month(string key, int page, int size, string type = "") => new { begin = Day(-30), end = Day(), key, type, page, size };

        [Fact]
        public void P2_purchase_receipts_of_the_coordinators_supplier_come_in_pages()
        {
            var c = coordinator.Value;
            var p1 = Ok(c.Get(H5, "GetCgOrderMain", Month("VPO", 1, 2)));
            var p2 = Ok(c.Get(H5, "GetCgOrderMain", Month("VPO", 2, 2)));
            // Count is the total of 3 across pages: page 1 holds 2, page 2 holds 1, and Page
            // echoes the requested page.
            Assert.Equal("3|2|1|2", $"{p1["Count"]}|{p1["list"].Count()}|{p2["list"].Count()}|{p2["Page"]}");
            // The two pages together hold every sheet once.
            Assert.Equal(new[] { "VPO01", "VPO02", "VPO03" }, Col((JArray)p1["list"], "sheet_no").Concat(Col((JArray)p2["list"], "sheet_no")).OrderBy(x => x));
            // type = "1" narrows the sheets to VPO01 and VPO03.
            Assert.Equal(new[] { "VPO01", "VPO03" }, Col(List(c.Get(H5, "GetCgOrderMain", Month("VPO", 1, 10, "1"))), "sheet_no").OrderBy(x => x));

            // Page 2 of size 2 holds the third line of VPO01; the head fields sit at the top level
            // with the line count.
            var d2 = Ok(c.Get(H5, "GetCgOrderDetail", new { sheet_no = "VPO01", page = 2, size = 2 }));
            Assert.Equal("VS01|绿源蔬菜合作社|VA01|3", J(d2, "sup_no", "sup_name", "ask_no", "Count"));
            Assert.Equal(new[] { "V0005|6|VPO01-003" }, J((JArray)d2["list"], "item_no", "order_qnty", "batch_num"));
            // A client that never logged in is refused.
            Assert.Equal("登录已失效", Error(new Client().Get(H5, "GetCgOrderMain", Month("VPO", 1, 2))));
        }

        [Fact]
        public void P3_put_away_sheets_come_in_pages_with_their_lines_and_the_suppliers_totals()
        {
            var c = coordinator.Value;
            var p1 = Ok(c.Get(H5, "GetPutShelf", Month("VPS", 1, 2)));
            var p2 = Ok(c.Get(H5, "GetPutShelf", Month("VPS", 2, 2)));
            // The same paging as P2: 3 sheets, split 2 and 1.
            Assert.Equal("3|2|1", $"{p1["Count"]}|{p1["list"].Count()}|{p2["list"].Count()}");
            var all = new JArray(p1["list"].Concat(p2["list"]).OrderBy(x => (string)x["sheet_no"]));
            // item_num counts a sheet's lines and shelf_qty sums them: VPS01 has 9.5 + 5 = 14.5.
            Assert.Equal(new[] { "VPS01|2|14.5|协调员老李", "VPS02|1|4|协调员老李", "VPS03|1|3|协调员老李" }, J(all, "sheet_no", "item_num", "shelf_qty", "oper_name"));

            Assert.Equal(new[] { "V0001|9.5|A-01", "V0002|5|A-02" }, J(List(c.Get(H5, "GetPutShelfDetail", new { sheet_no = "VPS01" })), "item_no", "shelf_qty", "location_no"));
            // Summed per supplier and item across sheets: V0001 lies on 2 sheets for 13.5, of
            // which 9.5 is on VPS01.
            Assert.Equal(new[] { "VS01|V0001|2|13.5", "VS01|V0002|1|5" }, J(List(c.Get(H5, "GetPutShelfs", Month("", 1, 10))), "sup_no", "item_no", "sheet_num", "shelf_qty"));
        }
    }
}
