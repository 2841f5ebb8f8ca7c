namespace Api.Model.wingman
{
    /// <summary>
    /// 开单商品明细，按 branch_no 分单
    /// </summary>
    public class AddOrderItem
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        public string item_no { get; set; }

        public string unit_no { get; set; }

        public decimal unit_factor { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal sale_price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal sale_qnty { get; set; }
    }
}
