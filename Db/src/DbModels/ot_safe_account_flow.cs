/*
 * Holds one flow record tying a sheet, a supcust_no and an item to up to ten voucher URL slots, a
 * voucher_no, ms_other and the operator and time of the entry. It is a plain data carrier with no
 * logic.
 */
using System;


namespace Db.DbModels
{
    public class ot_safe_account_flow
    {
        public decimal flow_id { get; set; }
        public string sheet_no { get; set; }
        public string supcust_no { get; set; }
        public string item_no { get; set; }
        public string voucher_url1 { get; set; }
        /// <summary>
        /// Only the first two voucher slots carry a date. Being non-nullable, an unset date reads
        /// as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime voucher_url1_date { get; set; }
        public string voucher_url2 { get; set; }
        public DateTime voucher_url2_date { get; set; }
        public string voucher_url3 { get; set; }
        public string voucher_url4 { get; set; }
        public string voucher_url5 { get; set; }
        public string voucher_url6 { get; set; }
        public string voucher_url7 { get; set; }
        public string voucher_url8 { get; set; }
        public string voucher_url9 { get; set; }
        public string voucher_url10 { get; set; }
        public string voucher_no { get; set; }
        public string ms_other { get; set; }
        public string oper_id { get; set; }
        public DateTime oper_date { get; set; }

    }
}
