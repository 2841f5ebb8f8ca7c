/*
 * Returns, for the page address in href, the appid, timestamp, noncestr and signature produced by
 * one WXConfigService.Create call, each as its own field.
 */
using Api.BLL.b2b;
using Api.Helper.Attributes;
using System;

namespace Api.SingOut.b2b.mina
{
    public class wxconfig:BaseService
    {
        private readonly WXConfigService bll;
        public wxconfig()
        {
            this.bll = new WXConfigService(this.GetDBContext());
        }
        [NotNull]
        public void get_wx_config(String href)
        {
            String appid;
            String timestamp;
            String noncestr;
            String signature;
            // href is passed to Create unchanged, with no checks in this method.
            this.bll.Create(href, out appid, out timestamp, out noncestr, out signature);
            this.Sing("appid", appid);
            this.Sing("timestamp", timestamp);
            this.Sing("noncestr", noncestr);
            this.Sing("signature", signature);

        }


    }
}
