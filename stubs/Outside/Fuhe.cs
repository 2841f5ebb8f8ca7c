// Stand-in for the fuhe (re-check) server (stubs/, setting fuhe): not that server. Serves the nine
// {fuhe}/api?t=... routes FuHeService posts, answering {datas, errMsg} from data/fuhe.json (batches with their
// customers and items, basket types) and from the re-check and basket records uploaded to it (kept in memory).
// Quantities are sent with decimals and dates without a 'T', so the caller's DataTable columns come out as
// double and text; texts go out unescaped since the caller strips every backslash before parsing.
using System.Text.Json.Nodes;

namespace Outside;

static class Fuhe
{
    static readonly object Gate = new();
    static JsonArray batches, basketTypes;
    static readonly List<JsonObject> checks = new(), baskets = new();
    static int seq;

    static readonly string[] CheckTexts = { "flow_id", "bc_no", "rec_code", "rec_name", "item_clsno", "item_no", "item_name", "barcode", "unit_no",
        "status", "req_sheet_no", "task_flow_id", "order_num", "jh", "oper_id", "oper_date" };
    static readonly string[] CheckQtys = { "need_qty", "qty", "check_qty" };
    static readonly string[] BasketTexts = { "flow_id", "trans_no", "sup_no", "show_num", "car_number", "driver_no", "jh", "oper_id", "oper_date", "is_upload" };

    public static void Map(WebApplication app, string dir)
    {
        var d = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "fuhe.json")));
        batches = d["batches"].AsArray();
        basketTypes = d["basket_types"].AsArray();

        app.MapPost("/fuhe/api", async (HttpRequest r) =>
        {
            try
            {
                var p = await Io.Input(r);
                lock (Gate) return Reply(Route(Io.S(p, "t"), p), "");
            }
            catch (Fail f) { return Reply(f.Datas, f.Message); }
        });
        // for tests and people: the baskets registered so far, by trans_no and/or basket_type
        app.MapGet("/fuhe/baskets", (string trans_no, string basket_type) =>
        {
            lock (Gate)
                return Reply(new JsonArray(baskets.Where(b => (string.IsNullOrEmpty(trans_no) || Io.S(b, "trans_no") == trans_no)
                    && (string.IsNullOrEmpty(basket_type) || Io.S(b, "basket_type") == basket_type)).Select(b => (JsonNode)b.DeepClone()).ToArray()), "");
        });
    }

    static IResult Reply(JsonNode datas, string errMsg) => Io.Json(new JsonObject { ["datas"] = datas ?? "", ["errMsg"] = errMsg });

    // route names are matched by case: UploaDbasketdetails and UploadBasketdetails are two routes
    static JsonNode Route(string t, JsonObject p) => t switch
    {
        "Getbc_no" => Rows(batches.OrderByDescending(b => Io.S(b, "out_date"), StringComparer.Ordinal).Select(b => new JsonObject
        {
            ["bc_no"] = Io.S(b, "bc_no"), ["bc_name"] = Io.S(b, "bc_name"), ["out_date"] = Io.S(b, "out_date"),
            ["cust_count"] = b["customers"].AsArray().Count,
            ["item_count"] = Items(b, null).Count(),
            ["diff_count"] = Items(b, null).Count(Differs),
            ["check_count"] = Items(b, null).Count(x => LastCheck(b, x.c, x.i) != null),
        })),
        "GetCustList" => Rows(Batch(p)["customers"].AsArray().Where(c => Io.S(c, "cust_no").Contains(Io.S(p, "cust_no")) || Io.S(c, "cust_name").Contains(Io.S(p, "cust_no")))
            .Select(c => { var b = Batch(p); return new JsonObject
            {
                ["bc_no"] = Io.S(b, "bc_no"), ["cust_no"] = Io.S(c, "cust_no"), ["cust_name"] = Io.S(c, "cust_name"),
                ["item_count"] = c["items"].AsArray().Count,
                ["diff_count"] = Items(b, c).Count(Differs),
                ["check_count"] = Items(b, c).Count(x => LastCheck(b, c, x.i) != null),
            }; })),
        "GetIteminCust" => Rows(Items(Batch(p), Cust(Batch(p), Io.S(p, "cust_no"))).Where(Differs).Select(x => ItemRow(Batch(p), x.c, x.i))),
        "GetIteminClass" => Rows(Items(Batch(p), Io.S(p, "cust_no") == "" ? null : Cust(Batch(p), Io.S(p, "cust_no")))
            .Where(x => Differs(x) && Io.S(x.i, "item_clsno").StartsWith(Io.S(p, "item_class"), StringComparison.Ordinal)).Select(x => ItemRow(Batch(p), x.c, x.i))),
        "GetCheckFlow" => Rows(checks.Where(c => Io.S(c, "bc_no") == Io.S(Batch(p), "bc_no") && (Io.S(p, "cust_no") == "" || Io.S(c, "rec_code") == Io.S(p, "cust_no")))
            .Reverse().Select(c => (JsonObject)c.DeepClone())),
        "Uploadfuhedetails" => UploadChecks(List(p)),
        "GetBasketType" => basketTypes.DeepClone(),
        "UploaDbasketdetails" => UploadBaskets(List(p), false),
        "UploadBasketdetails" => UploadBaskets(List(p), true),
        _ => throw new Fail("接口不存在: t=" + t),
    };

    static JsonArray Rows(IEnumerable<JsonObject> rows) => new(rows.Select(r => (JsonNode)r).ToArray());

    static JsonNode Batch(JsonObject p) =>
        batches.FirstOrDefault(b => Io.S(b, "bc_no") == Io.S(p, "bc_no")) ?? throw new Fail("备次不存在: " + Io.S(p, "bc_no"), new JsonArray());

    static JsonNode Cust(JsonNode batch, string cust_no) =>
        batch["customers"].AsArray().FirstOrDefault(c => Io.S(c, "cust_no") == cust_no) ?? throw new Fail("该备次没有此客户: " + cust_no, new JsonArray());

    /// <summary>The batch's item lines, of one customer or (cust null) of all.</summary>
    static IEnumerable<(JsonNode c, JsonNode i)> Items(JsonNode batch, JsonNode cust) =>
        batch["customers"].AsArray().Where(c => cust == null || c == cust).SelectMany(c => c["items"].AsArray().Select(i => (c, i)));

    /// <summary>A line differs when what was sorted (qty) is not what was asked for (need_qty).</summary>
    static bool Differs((JsonNode c, JsonNode i) x) => Io.D(x.i, "qty") != Io.D(x.i, "need_qty");

    static JsonObject LastCheck(JsonNode batch, JsonNode cust, JsonNode item) => checks.LastOrDefault(k => Io.S(k, "bc_no") == Io.S(batch, "bc_no")
        && Io.S(k, "rec_code") == Io.S(cust, "cust_no") && Io.S(k, "item_no") == Io.S(item, "item_no"));

    static decimal Q(decimal d) => decimal.Round(d, 2) + 0.00m;

    /// <summary>An item line in the columns of ot_weighing_check_flow, with the last re-check of it.</summary>
    static JsonObject ItemRow(JsonNode batch, JsonNode cust, JsonNode item)
    {
        var last = LastCheck(batch, cust, item);
        var row = new JsonObject { ["bc_no"] = Io.S(batch, "bc_no"), ["rec_code"] = Io.S(cust, "cust_no"), ["rec_name"] = Io.S(cust, "cust_name") };
        foreach (var kv in item.AsObject()) row[kv.Key] = kv.Value?.DeepClone();
        row["need_qty"] = Q(Io.D(item, "need_qty"));
        row["qty"] = Q(Io.D(item, "qty"));
        row["check_qty"] = Q(last == null ? 0m : Io.D(last, "check_qty"));
        row["status"] = last == null ? "0" : Io.S(last, "status");
        row["flow_id"] = last == null ? "" : Io.S(last, "flow_id");
        return row;
    }

    static List<JsonObject> List(JsonObject p) =>
        p["List"] is JsonArray a && a.Count > 0 && a.All(x => x is JsonObject) ? a.Select(x => x.AsObject()).ToList() : throw new Fail("List为空", "0");

    static JsonNode UploadChecks(List<JsonObject> list)
    {
        var rows = list.Select(x =>
        {
            var batch = batches.FirstOrDefault(b => Io.S(b, "bc_no") == Io.S(x, "bc_no")) ?? throw new Fail("备次不存在: " + Io.S(x, "bc_no"), "0");
            var cust = batch["customers"].AsArray().FirstOrDefault(c => Io.S(c, "cust_no") == Io.S(x, "rec_code")) ?? throw new Fail("该备次没有此客户: " + Io.S(x, "rec_code"), "0");
            var item = cust["items"].AsArray().FirstOrDefault(i => Io.S(i, "item_no") == Io.S(x, "item_no")) ?? throw new Fail("该客户没有此商品: " + Io.S(x, "item_no"), "0");
            var row = new JsonObject();
            foreach (var k in CheckTexts) row[k] = Io.S(x, k) != "" ? Io.S(x, k) : k == "rec_name" ? Io.S(cust, "cust_name") : Io.S(item, k);
            foreach (var k in CheckQtys) row[k] = Q(Io.D(x, k));
            if (Io.S(row, "flow_id") == "") row["flow_id"] = (++seq).ToString();
            return row;
        }).ToList();
        checks.AddRange(rows);
        return "1";
    }

    /// <summary>UploaDbasketdetails registers new basket lines (a trans_no already registered for that basket type is refused);
    /// UploadBasketdetails records history lines, replacing one already registered.</summary>
    static JsonNode UploadBaskets(List<JsonObject> list, bool replace)
    {
        var rows = list.Select(x =>
        {
            if (Io.S(x, "trans_no") == "") throw new Fail("trans_no为空", "0");
            if (!basketTypes.Any(t => Io.S(t, "basket_type") == Io.S(x, "basket_type"))) throw new Fail("篮筐类型不存在: " + Io.S(x, "basket_type"), "0");
            if (Io.D(x, "basket_count") <= 0) throw new Fail("件数必须大于0", "0");
            var row = new JsonObject();
            foreach (var k in BasketTexts) row[k] = Io.S(x, k);
            row["basket_count"] = (int)Io.D(x, "basket_count");
            row["basket_type"] = (int)Io.D(x, "basket_type");
            return row;
        }).ToList();
        foreach (var row in rows)
        {
            int at = baskets.FindIndex(b => Io.S(b, "trans_no") == Io.S(row, "trans_no") && Io.S(b, "basket_type") == Io.S(row, "basket_type"));
            if (at >= 0 && !replace) throw new Fail("该流水已登记: " + Io.S(row, "trans_no"), "0");
        }
        foreach (var row in rows)
        {
            int at = baskets.FindIndex(b => Io.S(b, "trans_no") == Io.S(row, "trans_no") && Io.S(b, "basket_type") == Io.S(row, "basket_type"));
            if (Io.S(row, "flow_id") == "") row["flow_id"] = at >= 0 ? Io.S(baskets[at], "flow_id") : (++seq).ToString();
            if (at >= 0) baskets[at] = row; else baskets.Add(row);
        }
        return "1";
    }
}
