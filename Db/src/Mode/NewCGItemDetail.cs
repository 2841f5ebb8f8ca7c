namespace Db.Mode
{
    /// <summary>
    /// 新品采购明细行（CgAssService.GetNewCGItemDetail 的一行）
    /// </summary>
    public class NewCGItemDetail
    {
        /// <summary>
        /// 报价流水号 co_t_cg_order_app_detail.flow_id，未报价时为0
        /// </summary>
        public long id { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public decimal price { get; set; }

        /// <summary>
        /// 计划采购数量
        /// </summary>
        public decimal plan_cg_qty { get; set; }

        /// <summary>
        /// 已报采购数量
        /// </summary>
        public decimal real_cg_qty { get; set; }

        public string sup_name { get; set; }

        public string ph_sheet_no { get; set; }

        /// <summary>
        /// 1 追加
        /// </summary>
        public string is_append { get; set; }
    }
}
