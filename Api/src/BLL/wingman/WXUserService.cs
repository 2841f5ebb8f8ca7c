/*
 * Turns a WeChat mini-program js_code into a logged-in operator session. GetOpenId exchanges the
 * code for an openid by sending a GET to the configured WeChat API's jscode2session endpoint,
 * using the app id and secret from Appsetting. GetTokenFromCode then finds the operator bound to
 * that openid in sa_t_mobile_oper, issues a token through TokenHelper and returns the operator's
 * details along with it. A reply without an openid, or an openid with no bound operator, raises a
 * RenritroException instead of returning null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using Newtonsoft.Json.Linq;

namespace Api.BLL.wingman
{
    public class WXUserService
    {
        readonly Db.DBContext Db;

        public WXUserService(Db.DBContext _Db)
        {
            Db = _Db;
        }

        public string GetOpenId(string js_code)
        {
            string appId = Appsetting.App_id;
            string secret = Appsetting.App_secret;

            // js_code is appended to the query string exactly as it is given.
            string url = Appsetting.Wx_api + "/sns/jscode2session?appid=" + appId + "&secret=" +
                         secret + "&js_code=" + js_code + "&grant_type=authorization_code";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "text/html;charset=UTF-8";
            // GetResponse throws a WebException on an error HTTP status, so only a successful
            // reply reaches the parsing below.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream resStream = response.GetResponseStream();
            // A null response stream is turned into an InvalidOperationException before any
            // reading starts.
            StreamReader sr = new StreamReader(resStream ?? throw new InvalidOperationException(),
                System.Text.Encoding.UTF8);
            string reply = sr.ReadToEnd();
            sr.Close();
            resStream.Close();
            // JObject.Parse throws if the reply body is not a JSON object.
            JObject replyJson = JObject.Parse(reply);

            // Success depends only on the reply containing an openid key. Any other reply falls
            // through to the exception.
            if (replyJson.TryGetValue("openid", out JToken openid)) return openid.ToString();
            throw new RenritroException(RestType.RestSysError, "微信用户信息获取失败");
        }

        public OpenToken GetTokenFromCode(string js_code)
        {
            string openId = GetOpenId(js_code);

            string sql = @"SELECT * FROM sa_t_mobile_oper as a
            WHERE a.open_id=@open_id;";
            var mo = Db.ExecuteToModel<Db.DbModels.sa_t_mobile_oper>(sql,
                new IDbDataParameter[] { new SqlParameter("@open_id", openId ?? "") });
            if (mo != null)
            {
                // Each successful login adds a new token and then prunes expired ones, so the
                // token store is cleaned on every login.
                TokenHelper.AddToken(mo.oper_id, out string token);
                TokenHelper.ClearExpiredToken();
                return new OpenToken()
                {
                    open_id = openId,
                    oper_id = mo.oper_id,
                    oper_name = mo.oper_name,
                    oper_type = mo.oper_type,
                    login_no = mo.login_no,
                    token = token
                };
            }

            // This is reached when WeChat accepted the code but no operator row is bound to the
            // returned openid.
            throw new RenritroException("自动登录失败");
        }
    }
}
