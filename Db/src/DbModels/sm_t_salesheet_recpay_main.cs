/*
 * Holds the acceptance header for a sale sheet: customer, branch, operator, memo, approval fields,
 * and creation and update times.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// 销售单验收主表
    /// </summary>
    public class sm_t_salesheet_recpay_main
    {
        public string sheet_no { get; set; }

        public string voucher_no { get; set; }

        public string branch_no { get; set; }

        public string cust_no { get; set; }

        public string oper_id { get; set; }

        public DateTime oper_date { get; set; }

        public string memo { get; set; }

        public string approve_man { get; set; }

        /// <summary>
        /// approve_flag is a char, so an unset value is '\0' rather than null.
        /// </summary>
        public char approve_flag { get; set; }

        public decimal num1 { get; set; }

        public decimal num2 { get; set; }

        public decimal num3 { get; set; }

        public DateTime create_time { get; set; }

        public DateTime update_time { get; set; }
    }
}
