/*
 * Holds one supplier quotation line for an item: the supplier, unit, price, suggested quantity,
 * quantity actually purchased and creation time.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// 供应商采购报价明细（小程序录入）
    /// </summary>
    public class co_t_cg_order_app_detail
    {
        /// <summary>
        /// This is the only property tagged AutoIncrement, which marks flow_id as the row's
        /// generated identifier.
        /// </summary>
        [AutoIncrement]
        public long flow_id { get; set; }

        /// <summary>
        /// 采购申请单，预采购时为空
        /// </summary>
        public string ph_sheet_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal unit_factor { get; set; }

        public string unit_no { get; set; }

        public string sup_no { get; set; }

        public string sup_name { get; set; }

        public decimal price { get; set; }

        /// <summary>
        /// 建议采购数量
        /// </summary>
        public decimal order_qnty { get; set; }

        /// <summary>
        /// 实际采购数量
        /// </summary>
        public decimal cg_qty { get; set; }

        public string detail_item_size { get; set; }

        public DateTime create_time { get; set; }
    }
}
