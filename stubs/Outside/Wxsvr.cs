// Stand-in for wxsvr, the WeChat gateway service (stubs/, setting wxsvr): not that service. Routes are
// {wxsvr}/<service>?t=<method>, JSON in (query and body), JSON out with errId ("0" ok) and errMsg.
// - wx_pay?t=create_task keeps a pay task and places its order with the WeChat Pay stand-in (WeChatApi.UnifiedOrder,
//   signed with the merchant key the caller sends). A billing stand-in: every task stays unpaid; nothing here marks
//   one paid, payment exists only as WeChat's notify that a test posts itself to the API's paynotify?t=check.
// - wx_user: scan-to-bind tasks; wx_user?t=scan is where a test or a person acts as the WeChat user who scans one.
// - wx_app?t=get_ticket: the official account of data/wxsvr.json with its access token and JS-SDK ticket
//   (made again when 7200 s old).
// - wx_msg?t=send_template keeps each template message; wx_msg?t=list reads them back.
using System.Text.Json.Nodes;

namespace Outside;

static class Wxsvr
{
    static readonly object Gate = new();
    static readonly Dictionary<string, JsonObject> payTasks = new(), userTasks = new(), users = new();
    static readonly List<JsonObject> messages = new();
    static JsonObject account;
    static int seq;

    public static void Map(WebApplication app, string dir)
    {
        account = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "wxsvr.json"))).AsObject();
        app.MapMethods("/wxsvr/{service}", new[] { "GET", "POST" }, async (string service, HttpRequest r) =>
        {
            try
            {
                var p = await Io.Input(r);
                JsonObject reply;
                lock (Gate) reply = Route(service + "?t=" + Io.S(p, "t"), p, r.Scheme + "://" + r.Host + r.PathBase);
                reply["errId"] = "0";
                reply["errMsg"] = "";
                return Io.Json(reply);
            }
            catch (Fail f) { return Io.Json(new JsonObject { ["errId"] = "1", ["errMsg"] = f.Message }); }
        });
    }

    static JsonObject Route(string route, JsonObject p, string host) => route switch
    {
        "wx_pay?t=create_task" => CreatePayTask(p),
        "wx_pay?t=get_task" => (JsonObject)Task(payTasks, p).DeepClone(),
        "wx_user?t=create_task" => CreateUserTask(p, host),
        "wx_user?t=get_task" => UserOf(Task(userTasks, p)),
        "wx_user?t=get_user" => (JsonObject)(users.GetValueOrDefault(First(p, "openid", "open_id")) ?? throw new Fail("微信用户不存在: " + First(p, "openid", "open_id"))).DeepClone(),
        "wx_user?t=scan" => Scan(p),
        "wx_app?t=get_ticket" => Ticket(),
        "wx_msg?t=send_template" => SendTemplate(p),
        "wx_msg?t=list" => new JsonObject { ["list"] = new JsonArray(messages.Where(m => Io.S(p, "touser") == "" || Io.S(m, "touser") == Io.S(p, "touser"))
            .Reverse().Select(m => m.DeepClone()).ToArray()) },
        _ => throw new Fail("接口不存在: " + route),
    };

    static JsonObject Task(Dictionary<string, JsonObject> tasks, JsonObject p) =>
        tasks.GetValueOrDefault(Io.S(p, "task_no")) ?? throw new Fail("任务不存在: " + Io.S(p, "task_no"));

    static string NewNo(string prefix) => prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + (++seq).ToString("0000");

    /// <summary>The first of the names the callers use for one value (OrderService and ValueCardService name them apart).</summary>
    static string First(JsonObject p, params string[] names) => names.Select(n => Io.S(p, n)).FirstOrDefault(v => v != "") ?? "";

    /// <summary>A pay task: the order is placed with WeChat Pay at once, signed with the merchant key the caller sends.
    /// Status stays "0", unpaid.</summary>
    static JsonObject CreatePayTask(JsonObject p)
    {
        var req = new Dictionary<string, string>
        {
            ["appid"] = Io.S(p, "appid"), ["mch_id"] = Io.S(p, "mcid"), ["nonce_str"] = Io.Hash(Guid.NewGuid().ToString())[..16],
            ["body"] = First(p, "pd_FrpId", "attach"), ["out_trade_no"] = First(p, "ord_id", "tran_no"), ["total_fee"] = First(p, "total_fee", "tot_amount"),
            ["notify_url"] = First(p, "notify_url", "notify_url_base"), ["trade_type"] = First(p, "trade_type", "tran_type"), ["openid"] = First(p, "open_id", "openid"),
        };
        req["sign"] = WeChatApi.Sign(req, Io.S(p, "key"));
        Dictionary<string, string> res;
        lock (WeChatApi.Gate) res = WeChatApi.UnifiedOrder(req);
        if (res["return_code"] != "SUCCESS") throw new Fail("微信下单失败: " + res["return_msg"]);

        var task = new JsonObject
        {
            ["task_no"] = NewNo("P"), ["status"] = "0", ["out_trade_no"] = req["out_trade_no"], ["total_fee"] = req["total_fee"],
            ["openid"] = req["openid"], ["prepay_id"] = res["prepay_id"], ["create_time"] = Io.Now(),
        };
        payTasks[Io.S(task, "task_no")] = task;
        return (JsonObject)task.DeepClone();
    }

    static readonly string[] UserFields = { "openid", "appid", "nickname", "sex", "province", "city", "country", "headimgurl", "unionid" };

    /// <summary>A scan-to-bind task of the official account: "user" binds a customer, "shop" a shop. qr_url is where
    /// the WeChat user's scan lands (wx_user?t=scan).</summary>
    static JsonObject CreateUserTask(JsonObject p, string host)
    {
        string type = Io.S(p, "task_type") == "" ? "user" : Io.S(p, "task_type");
        if (type != "user" && type != "shop") throw new Fail("task_type无效: " + type);
        string no = NewNo(type == "user" ? "U" : "S");
        userTasks[no] = new JsonObject { ["task_no"] = no, ["task_type"] = type, ["openid"] = "", ["create_time"] = Io.Now() };
        return new JsonObject { ["task_no"] = no, ["appid"] = Io.S(account, "appid"), ["task_type"] = type, ["qr_url"] = host + "/wxsvr/wx_user?t=scan&task_no=" + no };
    }

    /// <summary>The user who scanned the task, in the fields of Model/b2b wxuser; all "" until someone scans it.</summary>
    static JsonObject UserOf(JsonObject task)
    {
        var user = users.GetValueOrDefault(Io.S(task, "openid"));
        var o = new JsonObject { ["task_no"] = Io.S(task, "task_no"), ["task_type"] = Io.S(task, "task_type"), ["scanned"] = user != null ? "1" : "0" };
        foreach (var k in UserFields) o[k] = Io.S(user, k);
        return o;
    }

    /// <summary>For tests and people: acts as the WeChat user {openid, nickname, headimgurl, sex, ...} scanning the task's
    /// code. The user is kept (get_user finds them); a task scanned by one user is not taken by another.</summary>
    static JsonObject Scan(JsonObject p)
    {
        var task = Task(userTasks, p);
        string openid = First(p, "openid", "open_id");
        if (!System.Text.RegularExpressions.Regex.IsMatch(openid, "^[A-Za-z0-9_-]{6,64}$")) throw new Fail("openid无效: " + openid);
        if (Io.S(task, "openid") != "" && Io.S(task, "openid") != openid) throw new Fail("该二维码已被其他用户扫描");
        var user = new JsonObject();
        foreach (var k in UserFields) user[k] = Io.S(p, k) != "" ? Io.S(p, k) : Io.S(users.GetValueOrDefault(openid), k);
        user["openid"] = openid;
        user["appid"] = Io.S(account, "appid");
        users[openid] = user;
        task["openid"] = openid;
        task["scan_time"] = Io.Now();
        return UserOf(task);
    }

    /// <summary>The official account (appid, secret) with its access token and JS-SDK ticket, both derived from the
    /// account and the time they were made, and made again once 7200 s old.</summary>
    static JsonObject Ticket()
    {
        if (!DateTime.TryParse(Io.S(account, "create_time"), out var made) || DateTime.Now - made >= TimeSpan.FromSeconds(7200))
        {
            string now = Io.Now();
            account["create_time"] = now;
            account["token"] = Io.Hash("token\n" + Io.S(account, "appid") + "\n" + Io.S(account, "secret") + "\n" + now);
            account["ticket"] = Io.Hash("ticket\n" + Io.S(account, "token"));
        }
        var o = new JsonObject();
        foreach (var k in new[] { "appid", "secret", "token", "ticket", "create_time" }) o[k] = Io.S(account, k);
        return o;
    }

    /// <summary>A template message {touser, template_id, url, data:{first, keyword1.., remark: {value, color}}}: kept with a
    /// msgid and the text it would show (first, keywords, remark, a line each).</summary>
    static JsonObject SendTemplate(JsonObject p)
    {
        if (Io.S(p, "touser") == "") throw new Fail("touser为空");
        if (Io.S(p, "template_id") == "") throw new Fail("template_id为空");
        if (p["data"] is not JsonObject data) throw new Fail("data为空");
        var msg = new JsonObject
        {
            ["msgid"] = NewNo("M"), ["touser"] = Io.S(p, "touser"), ["template_id"] = Io.S(p, "template_id"), ["url"] = Io.S(p, "url"),
            ["data"] = data.DeepClone(), ["text"] = string.Join("\n", data.Select(kv => Io.S(kv.Value, "value"))), ["send_time"] = Io.Now(),
        };
        messages.Add(msg);
        return new JsonObject { ["msgid"] = Io.S(msg, "msgid") };
    }
}
