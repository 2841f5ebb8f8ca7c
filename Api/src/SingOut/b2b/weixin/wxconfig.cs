/*
 * Returns the appid, timestamp, noncestr and signature that WXConfigService.Create computes for
 * the page address in href, each sent under its own key.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Newtonsoft.Json;
using System.Security.Cryptography;



// ReSharper disable once CheckNamespace
namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 验旨符
    /// </summary>
    public class wxconfig : BaseService
    {
        private readonly WXConfigService bll;
        public wxconfig()
        {
            bll = new WXConfigService(GetDBContext());
        }
        /// <summary>
        /// 获取验证吗
        /// </summary>
        /// <param name="href"></param>
        [NotNull]
        public void get_wx_config(string href)
        {
            string appid, timestamp, noncestr, signature;
            // All four values come from a single Create call, so they belong to the same href.
            bll.Create(href,out appid, out timestamp, out noncestr, out signature);
            Sing("appid",appid);
            Sing("timestamp",timestamp);
            Sing("noncestr",noncestr);
            Sing("signature",signature);

        }
      
    }
}
