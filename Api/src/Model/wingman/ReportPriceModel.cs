namespace Api.Model.wingman
{
    /// <summary>
    /// 新建报价实体
    /// </summary>
    public class ReportPriceModel
    {
        /// <summary>
        /// 商品编号    
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 客户帐套(登录者)
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 新价格
        /// </summary>
        public decimal newprice { get; set; }
        /// <summary>
        /// 图片1
        /// </summary>
        public string img_url1 { get; set; }
        /// <summary>
        /// 图片2
        /// </summary>
        public string img_url2 { get; set; }
        /// <summary>
        /// 图片3
        /// </summary>
        public string img_url3 { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// GPS定位
        /// </summary>
        public string latitude { get; set; }
        /// <summary>
        /// GPS定位
        /// </summary>
        public string longitude { get; set; }
    }
}
