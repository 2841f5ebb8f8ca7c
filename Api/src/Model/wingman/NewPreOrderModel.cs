namespace Api.Model.wingman
{
    /// <summary>
    /// 3.8.1新建预开单传入实体
    /// </summary>
   public class NewPreOrderModel
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string unit_no { get; set; }
    }
}
