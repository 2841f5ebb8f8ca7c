/*
 * Maps one order sheet header row. It carries the sheet numbers that tie it to other sheets
 * (p_sheet_no, co_sheetno, ph_sheet_no), the supplier, branch and operator, and the approval
 * state. It also holds the amounts and, for delivery orders, the contact name, phone and address.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// Order sheet header (table co_t_order_main): B2B sale orders (trans_no S) and the wingman
    /// purchase sheets (Y, P). Insert writes every property that is set as a column.
    /// </summary>
    public class co_t_order_main
    {
        public string sheet_no { get; set; }
        public string p_sheet_no { get; set; }
        public string sup_no { get; set; }
        public string order_man { get; set; }
        public string oper_id { get; set; }
        /// <summary>
        /// oper_date, valid_date, approve_date and update_time are non-nullable DateTime values, so
        /// one that is never assigned holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime oper_date { get; set; }
        public DateTime valid_date { get; set; }
        /// <summary>
        /// total_amount, paid_amount and num1 to num3 are decimals that hold 0 when not assigned.
        /// </summary>
        public decimal total_amount { get; set; }
        public decimal paid_amount { get; set; }
        public string co_sheetno { get; set; }
        public string trans_no { get; set; }
        public string order_status { get; set; }
        public string approve_flag { get; set; }
        public string approve_man { get; set; }
        public DateTime approve_date { get; set; }
        public string agree_inhand { get; set; }
        public string coin_code { get; set; }
        public string branch_no { get; set; }
        public string cm_branch { get; set; }
        public string sale_way { get; set; }
        public string memo { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public decimal num3 { get; set; }
        public DateTime update_time { get; set; }
        public string ask_no { get; set; }
        public string sname { get; set; }
        public string mobile { get; set; }
        public string address { get; set; }
        public string is_gen_pc { get; set; }
        public string is_change { get; set; }
        public string ph_sheet_no { get; set; }
    }
}
