/*
 * Links WeChat users to the shop through the wxsvr gateway and the local wx_user table. CreateTask
 * asks wxsvr for a task of type user or shop and returns its task_no and appid. After the scan,
 * get_wx_info or get_wx_shop_info reads the same task by task_no. Every gateway call goes through
 * Call, so a non-zero errId becomes a RenritroException rather than a reply. Save writes a scanned
 * user into wx_user, inserting a new openid or refreshing the name and avatar of a known one,
 * while GetOpenId calls the WeChat API directly instead of wxsvr.
 */
using System.Net;
using System.Text;
using Api.BLL.b2b.DAL_N;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Api.BLL.b2b
{
    /// <summary>
    /// WeChat users of the b2b shop: scan-to-bind tasks on wxsvr, users kept in wx_user, and the
    /// openid of a mini program login code.
    /// </summary>
    public class WXUserService
    {
        readonly DBContext Db;

        public WXUserService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Posts to the wxsvr user route t and returns its reply, or throws its errMsg.
        /// </summary>
        private static string Call(string t, object input)
        {
            // The input object is serialized to JSON as the request body, and t selects the wxsvr
            // action, such as create_task, get_task or get_user.
            string reply = RenritroRequest.Post(Appsetting.Wxsvr + "/wx_user?t=" + t, JsonConvert.SerializeObject(input));
            ReadContextByJson r = new ReadContextByJson(reply);
            // Any errId other than the text "0" is raised as an exception carrying errMsg, whereas
            // MessageService.Create only logs a refusal.
            if (r.Read("errId") != "0")
            {
                throw new RenritroException(r.Read("errMsg"));
            }
            return reply;
        }

        private void CreateTask(string task_type, out string task_no, out string appid)
        {
            // The anonymous object serializes as a task_type field whose value is "user" or
            // "shop", passed in by the public wrappers below.
            ReadContextByJson r = new ReadContextByJson(Call("create_task", new { task_type }));
            task_no = r.Read("task_no");
            appid = r.Read("appid");
        }

        /// <summary>
        /// Keeps the user in wx_user; a task not scanned yet (no openid) keeps nothing.
        /// </summary>
        private wx_user Save(wxuser user)
        {
            // Reading a task before anyone has scanned gives no openid, and returning null here
            // lets get_wx_info hand back empty values instead of failing.
            if (string.IsNullOrEmpty(user.openid))
            {
                return null;
            }
            wx_userDAL dal = new wx_userDAL(Db);
            // The lookup is by openid, but the update below is matched on cus_id.
            wx_user model = dal.SelectByOpenId(user.openid);
            if (model == null)
            {
                // A first-time user gets the cus_id that dal.GetMaxCusId() returns, and the
                // profile fields come from the gateway reply.
                model = new wx_user { cus_id = dal.GetMaxCusId(), openid = user.openid, nickname = user.nickname, headimgurl = user.headimgurl };
                Db.Insert(model);
            }
            else
            {
                model.nickname = user.nickname;
                model.headimgurl = user.headimgurl;
                // Only nickname and headimgurl are rewritten, so a changed WeChat profile replaces
                // the stored one while cus_id and openid stay as they are.
                Db.Update(model, "cus_id", "nickname,headimgurl");
            }
            return model;
        }

        /// <summary>
        /// 创建扫码登记任务
        /// </summary>
        public void create_task(out string task_no, out string appid)
        {
            CreateTask("user", out task_no, out appid);
        }

        /// <summary>
        /// 创建扫店铺二维码任务
        /// </summary>
        public void create_task_shop(out string task_no, out string appid)
        {
            CreateTask("shop", out task_no, out appid);
        }

        /// <summary>
        /// 查询扫码的微信用户，未扫码时各值为空
        /// </summary>
        public void get_wx_info(string task_no, out string wx_head_url, out string wx_nick_name, out string open_id)
        {
            wxuser user = new wxuser(Call("get_task", new { task_no }));
            // The saved row is discarded, and the out values below are read from the gateway reply
            // rather than from wx_user.
            Save(user);
            wx_head_url = user.headimgurl;
            wx_nick_name = user.nickname;
            open_id = user.openid;
        }

        /// <summary>
        /// 查询扫店铺二维码的微信用户
        /// </summary>
        public void get_wx_shop_info(string task_no, out string open_id)
        {
            // Unlike get_wx_info, the shop scan is only read and is never written to wx_user.
            open_id = new wxuser(Call("get_task", new { task_no })).openid;
        }

        public void get_wx_info_by_open_id(string open_id, out string wx_head_url, out string wx_nick_name)
        {
            // The local row is preferred, and only an openid unknown to wx_user triggers the
            // get_user gateway call. Save returns null when that reply has no openid, which leads
            // to the exception below.
            wx_user model = new wx_userDAL(Db).SelectByOpenId(open_id)
                            ?? Save(new wxuser(Call("get_user", new { openid = open_id })));
            if (model == null)
            {
                throw new RenritroException("微信用户不存在");
            }
            wx_head_url = model.headimgurl;
            wx_nick_name = model.nickname;
        }

        public string GetOpenId(string js_code)
        {
            // Exchanges the one-time js_code for an openid through the WeChat jscode2session
            // endpoint.
            string url = Appsetting.Wx_api + "/sns/jscode2session?appid=" + Appsetting.B2B_App_id + "&secret=" +
                         Appsetting.B2B_App_secret + "&js_code=" + js_code + "&grant_type=authorization_code";
            string reply;
            // The WebClient is disposed after this single download, and UTF8 is set so the JSON
            // reply text is decoded as UTF-8.
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                reply = client.DownloadString(url);
            }
            JObject replyJson = JObject.Parse(reply);
            // A reply without openid, such as a WeChat error reply carrying errcode, ends in the
            // generic exception, and the WeChat error details are not passed on.
            if (replyJson.TryGetValue("openid", out JToken openid)) return openid.ToString();
            throw new RenritroException(RestType.RestSysError, "微信用户信息获取失败");
        }
    }
}
