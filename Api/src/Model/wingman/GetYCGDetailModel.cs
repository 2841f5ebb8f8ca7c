namespace Api.Model.wingman
{
    /// <summary>
    /// Header plus detail rows. Here the rows are named list, where the other header/detail models
    /// use body.
    /// </summary>
    public class GetYCGDetailModel
    {
        public GetYCGDetailHand hand { get; set; }
        public System.Data.DataTable list { get; set; }
    }
    /// <summary>
    /// 预采购详情头部实体
    /// </summary>
    public class GetYCGDetailHand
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
        /// 单位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 品种规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 需要采购数量
        /// </summary>
        public decimal plan_qty { get; set; }
    }
}
