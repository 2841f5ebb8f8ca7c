namespace Api.Model.wingman
{
    /// <summary>
    /// 3.0.5接口详情实体
    /// </summary>
   public class OpenToken
    {
        /// <summary>
        /// open_id
        /// </summary>
        public string open_id { get; set; }
        /// <summary>
        /// 令牌
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 帐套编号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 帐套名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 帐套开放类型
        /// </summary>
        public string oper_type { get; set; }
        /// <summary>
        /// 登录帐号
        /// </summary>
        public string login_no { get; set; }
    }
}
