/*
 * Produces the values a page needs to configure the WeChat JS-SDK. It asks wxsvr for the app id
 * and jsapi ticket, then signs them for the given URL together with a fresh timestamp and nonce.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Signs the JS-SDK config of the official account with the jsapi ticket from wxsvr.
    /// </summary>
    public class WXConfigService
    {
        readonly DBContext Db;

        public WXConfigService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// signature = SHA1 (lower-case hex) of jsapi_ticket=..&amp;noncestr=..&amp;timestamp=..&amp;url=href
        /// </summary>
        public void Create(string href, out string appid, out string timestamp, out string noncestr, out string signature)
        {
            // The ticket service is called on every Create with an empty JSON body. Any errId
            // other than "0" aborts with that reply's errMsg.
            string reply = RenritroRequest.Post(Appsetting.Wxsvr + "/wx_app?t=get_ticket", "{}");
            ReadContextByJson r = new ReadContextByJson(reply);
            if (r.Read("errId") != "0")
            {
                throw new RenritroException(r.Read("errMsg"));
            }
            wxapp app = new wxapp(reply);
            appid = app.appid;
            timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            // The nonce is the first 16 of the 32 hex digits of a new GUID.
            noncestr = Guid.NewGuid().ToString("N").Substring(0, 16);
            string text = "jsapi_ticket=" + app.ticket + "&noncestr=" + noncestr + "&timestamp=" + timestamp + "&url=" + href;
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                // BitConverter gives dash-separated upper-case pairs such as "AB-CD"; removing the
                // dashes and lowering yields "abcd".
                signature = BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
