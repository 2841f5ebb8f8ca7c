// Stand-in for the SMS gateway (stubs/, setting sms_api): not an SMS gateway, it sends nothing. POST {sms_api}
// with {mobile, code, minutes} (Api.Helper.SmsService) records the message and answers {"errId":"200","errMsg":"ok"};
// GET {sms_api}/sent?mobile=... reads the recorded messages back, newest first (for tests and people).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Outside;

static class Sms
{
    static readonly List<JsonObject> sent = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/sms", async (HttpRequest r) =>
        {
            try
            {
                var p = await Io.Input(r);
                string mobile = Io.S(p, "mobile").Trim(), code = Io.S(p, "code").Trim(), minutes = Io.S(p, "minutes");
                if (!Regex.IsMatch(mobile, @"^\+?[0-9]{5,15}$")) throw new Fail("手机号码无效: " + mobile);
                if (code == "") throw new Fail("验证码为空");
                lock (sent)
                    sent.Add(new JsonObject
                    {
                        ["id"] = sent.Count + 1, ["mobile"] = mobile, ["code"] = code, ["minutes"] = minutes,
                        ["text"] = "您的验证码为" + code + (minutes == "" ? "" : "，" + minutes + "分钟内有效") + "。",
                        ["sent_at"] = Io.Now(),
                    });
                return Io.Json(new JsonObject { ["errId"] = "200", ["errMsg"] = "ok" });
            }
            catch (Fail f) { return Io.Json(new JsonObject { ["errId"] = "400", ["errMsg"] = f.Message }); }
        });
        app.MapGet("/sms/sent", (string mobile) =>
        {
            lock (sent)
            {
                var list = sent.Where(m => string.IsNullOrEmpty(mobile) || Io.S(m, "mobile") == mobile).Reverse().ToList();
                return Io.Json(new JsonObject
                {
                    ["errId"] = "200", ["errMsg"] = "", ["count"] = list.Count,
                    ["code"] = list.Count > 0 ? Io.S(list[0], "code") : "",
                    ["list"] = new JsonArray(list.Select(m => (JsonNode)m.DeepClone()).ToArray()),
                });
            }
        });
    }
}
