namespace Api.BLL.b2b.Wxpay
{
    /// <summary>
    /// The merchant's WeChat Pay account: app id and secret, merchant id (mch_id) and the key that
    /// signs each request.
    /// </summary>
    public class WxpayConfig
    {
        public string appid { get; set; }
        public string secret { get; set; }
        public string mcid { get; set; }
        public string paykey { get; set; }

        public WxpayConfig(string appid, string secret, string mcid, string paykey)
        {
            this.appid = appid;
            this.secret = secret;
            this.mcid = mcid;
            this.paykey = paykey;
        }
    }
}
