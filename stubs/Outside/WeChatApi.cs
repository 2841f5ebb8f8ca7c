// Stand-in for the WeChat API host (stubs/, setting wx_api): not WeChat. GET sns/jscode2session gives an openid
// computed from appid + js_code (same code, same openid); POST pay/unifiedorder checks the WeChat Pay sign with the
// merchant key that data/merchants.json holds for the mch_id ({"mch_id": "key"}) and places an unpaid order
// (prepay_id, code_url). Nothing here marks an order paid: payment exists only as the notify a test posts itself.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Outside;

static class WeChatApi
{
    static Dictionary<string, string> keys;
    public static readonly object Gate = new();
    static readonly Dictionary<string, Dictionary<string, string>> orders = new();   // by mch_id + "/" + out_trade_no

    public static void Map(WebApplication app, string dir)
    {
        keys = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dir, "merchants.json")));
        app.MapGet("/wxapi/sns/jscode2session", (string appid, string secret, string js_code, string grant_type) =>
            Io.Json(Session(appid, secret, js_code, grant_type)));
        app.MapPost("/wxapi/pay/unifiedorder", async (HttpRequest r) =>
        {
            Dictionary<string, string> p;
            try { p = XDocument.Parse(await new StreamReader(r.Body).ReadToEndAsync()).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value); }
            catch (Exception) { p = null; }
            Dictionary<string, string> reply;
            lock (Gate) reply = p == null ? new() { ["return_code"] = "FAIL", ["return_msg"] = "XML格式错误" } : UnifiedOrder(p);
            return Results.Text(ToXml(reply), "text/xml; charset=utf-8");
        });
        // for tests and people: the orders placed so far (all stay NOTPAY)
        app.MapGet("/wxapi/pay/orders", (string out_trade_no) =>
        {
            lock (Gate)
                return Io.Json(new JsonArray(orders.Values.Where(o => string.IsNullOrEmpty(out_trade_no) || o["out_trade_no"] == out_trade_no)
                    .Select(o => (JsonNode)new JsonObject(o.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value)))).ToArray()));
        });
    }

    /// <summary>A code is 8 to 64 letters, digits, '-' or '_'; the openid is "o" and 27 characters of a hash of appid and code.</summary>
    public static JsonObject Session(string appid, string secret, string js_code, string grant_type)
    {
        if (string.IsNullOrEmpty(appid)) return new JsonObject { ["errcode"] = 41002, ["errmsg"] = "appid missing" };
        if (string.IsNullOrEmpty(secret)) return new JsonObject { ["errcode"] = 41004, ["errmsg"] = "appsecret missing" };
        if (grant_type != "authorization_code") return new JsonObject { ["errcode"] = 40002, ["errmsg"] = "invalid grant_type" };
        if (!Regex.IsMatch(js_code ?? "", "^[A-Za-z0-9_-]{8,64}$")) return new JsonObject { ["errcode"] = 40029, ["errmsg"] = "invalid code" };
        return new JsonObject { ["session_key"] = SessionKey(appid, js_code), ["openid"] = OpenId(appid, js_code) };
    }

    public static string OpenId(string appid, string code) =>
        "o" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(appid + "\n" + code))).Replace('+', '-').Replace('/', '_')[..27];

    static string SessionKey(string appid, string code) =>
        Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("session\n" + appid + "\n" + code))[..16]);

    /// <summary>WeChat Pay's sign: the non-empty parameters but sign, sorted by name, as k=v&amp;..., then &amp;key=KEY;
    /// MD5, upper-case hex.</summary>
    public static string Sign(IDictionary<string, string> p, string key)
    {
        string s = string.Join("&", p.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => kv.Key + "=" + kv.Value)) + "&key=" + key;
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));
    }

    static readonly string[] Required = { "appid", "mch_id", "nonce_str", "sign", "body", "out_trade_no", "total_fee", "spbill_create_ip", "notify_url", "trade_type" };

    /// <summary>Places an unpaid order; the same out_trade_no asked again with the same amount gets the same prepay_id.</summary>
    public static Dictionary<string, string> UnifiedOrder(Dictionary<string, string> p)
    {
        string Get(string k) => p.TryGetValue(k, out var v) ? v : "";
        var missing = Required.FirstOrDefault(k => Get(k) == "");
        if (missing != null) return new() { ["return_code"] = "FAIL", ["return_msg"] = "缺少参数" + missing };
        if (!keys.TryGetValue(Get("mch_id"), out var key)) return new() { ["return_code"] = "FAIL", ["return_msg"] = "mch_id参数格式错误" };
        if (Sign(p, key) != Get("sign")) return new() { ["return_code"] = "FAIL", ["return_msg"] = "签名错误" };

        var reply = new Dictionary<string, string>
        {
            ["return_code"] = "SUCCESS", ["return_msg"] = "OK", ["appid"] = Get("appid"), ["mch_id"] = Get("mch_id"),
            ["nonce_str"] = Io.Hash(Guid.NewGuid().ToString())[..16],
        };
        string err = !int.TryParse(Get("total_fee"), out int fee) || fee <= 0 ? "total_fee必须为正整数(分)"
            : !new[] { "JSAPI", "NATIVE", "APP", "MWEB" }.Contains(Get("trade_type")) ? "trade_type无效"
            : Get("trade_type") == "JSAPI" && Get("openid") == "" ? "JSAPI支付必须传openid" : null;
        string id = Get("mch_id") + "/" + Get("out_trade_no");
        if (err == null && orders.TryGetValue(id, out var old) && (old["total_fee"] != Get("total_fee") || old["trade_type"] != Get("trade_type")))
        {
            reply["result_code"] = "FAIL"; reply["err_code"] = "INVALID_REQUEST"; reply["err_code_des"] = "201 商户订单号重复";
        }
        else if (err != null)
        {
            reply["result_code"] = "FAIL"; reply["err_code"] = "PARAM_ERROR"; reply["err_code_des"] = err;
        }
        else
        {
            if (!orders.TryGetValue(id, out var order))
            {
                string h = Io.Hash(id + "\n" + Get("total_fee") + "\n" + DateTime.Now.Ticks);
                orders[id] = order = new()
                {
                    ["appid"] = Get("appid"), ["mch_id"] = Get("mch_id"), ["out_trade_no"] = Get("out_trade_no"), ["body"] = Get("body"),
                    ["total_fee"] = Get("total_fee"), ["trade_type"] = Get("trade_type"), ["openid"] = Get("openid"), ["notify_url"] = Get("notify_url"),
                    ["attach"] = Get("attach"), ["prepay_id"] = "wx" + DateTime.Now.ToString("ddHHmmssfff") + h[..21],
                    ["code_url"] = "weixin://wxpay/bizpayurl?pr=" + h[21..28], ["trade_state"] = "NOTPAY", ["time_start"] = DateTime.Now.ToString("yyyyMMddHHmmss"),
                };
            }
            reply["result_code"] = "SUCCESS";
            reply["trade_type"] = order["trade_type"];
            reply["prepay_id"] = order["prepay_id"];
            if (order["trade_type"] == "NATIVE") reply["code_url"] = order["code_url"];
        }
        reply["sign"] = Sign(reply, key);
        return reply;
    }

    static string ToXml(Dictionary<string, string> d) =>
        "<xml>" + string.Concat(d.Select(kv => "<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">")) + "</xml>";
}
