/*
 * Describes one weighing or picking record for an item against a task. It holds the needed
 * quantity, the weighed quantity and weight, the operator, the request sheet line and the batch.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// 称重/配货记录
    /// </summary>
    public class ot_weighing
    {
        /// <summary>
        /// flow_id is an int here, while task_flow_id, which points at a task's flow_id, is typed
        /// decimal, so comparisons between them need a type conversion.
        /// </summary>
        public int flow_id { get; set; }

        public DateTime create_time { get; set; }

        /// <summary>
        /// 对应 ot_weighing_task.flow_id
        /// </summary>
        public decimal task_flow_id { get; set; }

        public string rec_code { get; set; }

        public string bc_no { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string order_unit { get; set; }

        public string bala_flag { get; set; }

        public decimal need_qty { get; set; }

        public string sup_no { get; set; }

        public decimal qty { get; set; }

        public decimal weight { get; set; }

        public DateTime oper_date { get; set; }

        public string oper_id { get; set; }

        public string jh { get; set; }

        public string group_no { get; set; }

        public int group_index { get; set; }

        /// <summary>
        /// req_sheet_no and req_sheet_sort together name the request sheet and the position of the
        /// line on it.
        /// </summary>
        public string req_sheet_no { get; set; }

        public int req_sheet_sort { get; set; }

        public decimal pick_rate { get; set; }

        public string batch_num { get; set; }
    }
}
