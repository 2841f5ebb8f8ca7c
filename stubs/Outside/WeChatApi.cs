// Stand-in for the WeChat API host (stubs/, setting wx_api): not WeChat. GET sns/jscode2session gives an openid
// computed from appid + js_code (same code, same openid; a blank code gives none); POST pay/unifiedorder checks the
// sign with the merchant key that data/merchants.json holds for the mch_id ({"mch_id": "key"}) and places an unpaid
// order (prepay_id, code_url). Nothing here marks an order paid: payment exists only as the notify a test posts itself.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Outside;

static class WeChatApi
{
    static Dictionary<string, string> keys;
    public static readonly object Gate = new();
    static readonly List<Dictionary<string, string>> orders = new();
    static int seq;

    public static void Map(WebApplication app, string dir)
    {
        keys = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dir, "merchants.json")));
        app.MapGet("/wxapi/sns/jscode2session", (string appid, string js_code) =>
            Io.Json(string.IsNullOrWhiteSpace(js_code) ? new JsonObject() : new JsonObject { ["openid"] = OpenId(appid, js_code) }));
        app.MapPost("/wxapi/pay/unifiedorder", async (HttpRequest r) =>
        {
            var p = XDocument.Parse(await new StreamReader(r.Body).ReadToEndAsync()).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            Dictionary<string, string> reply;
            lock (Gate) reply = UnifiedOrder(p);
            return Results.Text("<xml>" + string.Concat(reply.Select(kv => "<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">")) + "</xml>",
                "text/xml; charset=utf-8");
        });
        // for tests and people: the orders placed so far (all unpaid)
        app.MapGet("/wxapi/pay/orders", (string out_trade_no) =>
        {
            lock (Gate)
                return Io.Json(new JsonArray(orders.Where(o => string.IsNullOrEmpty(out_trade_no) || o["out_trade_no"] == out_trade_no)
                    .Select(o => (JsonNode)new JsonObject(o.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value)))).ToArray()));
        });
    }

    static string OpenId(string appid, string code) =>
        "o" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(appid + "\n" + code))).Replace('+', '-').Replace('/', '_')[..27];

    /// <summary>WeChat Pay's sign: the non-empty parameters but sign, sorted by name, as k=v&amp;..., then &amp;key=KEY;
    /// MD5, upper-case hex.</summary>
    public static string Sign(IDictionary<string, string> p, string key)
    {
        string s = string.Join("&", p.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Key + "=" + kv.Value)) + "&key=" + key;
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    }

    /// <summary>Places an unpaid order when the sign holds with the mch_id's key.</summary>
    public static Dictionary<string, string> UnifiedOrder(Dictionary<string, string> p)
    {
        string Get(string k) => p.TryGetValue(k, out var v) ? v : "";
        if (!keys.TryGetValue(Get("mch_id"), out var key) || Sign(p, key) != Get("sign"))
            return new() { ["return_code"] = "FAIL", ["return_msg"] = "签名错误" };
        var order = p.Where(kv => kv.Key != "sign" && kv.Key != "nonce_str").ToDictionary(kv => kv.Key, kv => kv.Value);
        order["prepay_id"] = "prepay" + ++seq;
        order["code_url"] = "code" + seq;
        orders.Add(order);
        return new() { ["return_code"] = "SUCCESS", ["result_code"] = "SUCCESS", ["prepay_id"] = order["prepay_id"], ["code_url"] = order["code_url"] };
    }
}
