/*
 * Holds one acceptance line for a sale sheet, recording the item, batch and received quantity and
 * linking back to the sale line it checks.
 */
namespace Db.DbModels
{
    /// <summary>
    /// 销售单验收明细，real_qnty 为实收数量
    /// </summary>
    public class sm_t_salesheet_recpay_detail
    {
        /// <summary>
        /// flow_id is decimal here, while task_flow_id is int, matching the int flow_id of
        /// sm_t_salesheet_detail.
        /// </summary>
        public decimal flow_id { get; set; }

        public string sheet_no { get; set; }

        public int sheet_sort { get; set; }

        public string voucher_no { get; set; }

        /// <summary>
        /// 对应 sm_t_salesheet_detail.flow_id
        /// </summary>
        public int task_flow_id { get; set; }

        public string item_no { get; set; }

        public decimal real_qnty { get; set; }

        public string batch_num { get; set; }

        public string other1 { get; set; }

        public string other2 { get; set; }

        public string other3 { get; set; }

        public string other4 { get; set; }

        public decimal num1 { get; set; }

        public decimal num2 { get; set; }

        public decimal num3 { get; set; }

        public decimal num4 { get; set; }
    }
}
