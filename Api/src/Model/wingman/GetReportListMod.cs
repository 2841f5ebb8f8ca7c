namespace Api.Model.wingman
{
    /// <summary>
    /// 3.2.2接口详情内容
    /// </summary>
   public class GetReportListMod
    {
        /// <summary>
        /// hand carries one product's unit and prices. body holds the list rows as a DataTable
        /// whose columns are set by whatever fills it.
        /// </summary>
        public ReportListItem hand { get; set; }
        public System.Data.DataTable body { get; set; }
    }

    /// <summary>
    /// 3.2.2接口，商品单位列表详情
    /// </summary>
    public class ReportListItem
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
        /// 价格
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 底价
        /// </summary>
        public decimal base_price { get; set; }
    }
}
