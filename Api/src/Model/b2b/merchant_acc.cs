namespace Api.Model.b2b
{
    /// <summary>
    /// WeChat pay account of the merchant (columns of table merchant).
    /// </summary>
    public class merchant_acc
    {
        public string wx_appid { get; set; }
        public string wx_secret { get; set; }
        public string wx_mcid { get; set; }
        public string wx_paykey { get; set; }
    }
}
