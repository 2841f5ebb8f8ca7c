namespace Db.DbModels
{
    /// <summary>
    /// flow_id is inserted as given, because it has no AutoIncrement marker.
    /// </summary>
    public class co_t_store_accept_diff
    {
        public int flow_id { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string barcode { get; set; }
        /// <summary>
        /// 出菜量
        /// </summary>
        public decimal out_qty { get; set; }
        /// <summary>
        /// 实验量
        /// </summary>
        public decimal real_qty { get; set; }
        /// <summary>
        /// 差异量
        /// </summary>
        public decimal diff_qty { get; set; }
        /// <summary>
        /// Null strings such as img_url are left out of the insert, but Update writes them as an
        /// empty string.
        /// </summary>
        public string img_url { get; set; }
    }
}
