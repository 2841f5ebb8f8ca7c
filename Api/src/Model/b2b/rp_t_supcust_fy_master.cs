/*
 * Plain data holder for one customer receivable voucher header, carrying payer, approval and
 * amount fields as simple properties.
 */
using System;

namespace Api.Model.b2b
{
    /// <summary>
    /// Customer receivable voucher header (table rp_t_supcust_fy_master). Insert writes every property that is set as a column.
    /// </summary>
    public class rp_t_supcust_fy_master
    {
        public string sheet_no { get; set; }
        public string supcust_no { get; set; }
        public string supcust_flag { get; set; }
        public string pay_type { get; set; }
        /// <summary>
        /// Value-type properties have no null state: an unassigned DateTime reads DateTime.MinValue
        /// and an unassigned decimal reads 0, so a null check cannot tell an unset value from a
        /// real one.
        /// </summary>
        public DateTime pay_date { get; set; }
        public string old_no { get; set; }
        public string oper_id { get; set; }
        public DateTime oper_date { get; set; }
        public string approve_flag { get; set; }
        public string approve_man { get; set; }
        public DateTime approve_date { get; set; }
        public string is_payed { get; set; }
        public string sale_man { get; set; }
        public string branch_no { get; set; }
        public string cm_branch { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public decimal num3 { get; set; }
        /// <summary>
        /// total_amount and paid_amount are independent, and nothing here keeps paid_amount within
        /// total_amount.
        /// </summary>
        public decimal total_amount { get; set; }
        public decimal paid_amount { get; set; }
        public string pay_way { get; set; }
        public string pay_name { get; set; }
    }
}
