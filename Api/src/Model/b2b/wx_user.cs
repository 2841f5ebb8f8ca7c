namespace Api.Model.b2b
{
    /// <summary>
    /// WeChat user seen by the scan-to-bind tasks (table wx_user).
    /// </summary>
    public class wx_user
    {
        public int cus_id { get; set; }
        public string openid { get; set; }
        public string nickname { get; set; }
        public string headimgurl { get; set; }
    }
}
