/*
 * Holds one line of a sale sheet, tied to its header by sheet_no and placed by sheet_sort. It
 * carries the item, sold quantity, batch and generic other and num fields.
 */
namespace Db.DbModels
{
    /// <summary>
    /// 销售单明细
    /// </summary>
    public class sm_t_salesheet_detail
    {
        /// <summary>
        /// Acceptance lines point back to this row through
        /// sm_t_salesheet_recpay_detail.task_flow_id.
        /// </summary>
        public int flow_id { get; set; }

        public string sheet_no { get; set; }

        public int sheet_sort { get; set; }

        public string voucher_no { get; set; }

        public string item_no { get; set; }

        public decimal sale_qnty { get; set; }

        /// <summary>
        /// 按件验货时传入的实收数量
        /// </summary>
        public decimal ret_qnty { get; set; }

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
