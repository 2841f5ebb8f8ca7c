/*
 * Maps a B2B order header keyed by the string ord_id. It holds quantity and amount totals,
 * delivery contact details, the payment split and several status fields, plus links to the
 * customer, salesman and related sheets.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// B2B order header (table tr_order).
    /// </summary>
    public class tr_order
    {
        /// <summary>
        /// Order lines in tr_order_item carry this same ord_id.
        /// </summary>
        public string ord_id { get; set; }
        public string status { get; set; }
        public int mc_id { get; set; }
        public decimal qty { get; set; }
        public decimal amount { get; set; }
        /// <summary>
        /// enable_qty and enable_amount sit beside qty and amount as separate figures, and nothing
        /// in the class derives one from the other.
        /// </summary>
        public decimal enable_qty { get; set; }
        public decimal enable_amount { get; set; }
        public DateTime create_time { get; set; }
        public string company { get; set; }
        public string sname { get; set; }
        public string mobile { get; set; }
        public string address { get; set; }
        public string openid { get; set; }
        public string send_status { get; set; }
        public string pay_type { get; set; }
        public string build_status { get; set; }
        /// <summary>
        /// card_pay, discount_amt and pay_weixin are stored independently of amount, and no
        /// relation between them is enforced here.
        /// </summary>
        public decimal card_pay { get; set; }
        public string flow_no { get; set; }
        public string distribution_type { get; set; }
        public decimal discount_amt { get; set; }
        public string cus_remark { get; set; }
        public decimal pay_weixin { get; set; }
        public string reach_time { get; set; }
        public string cus_no { get; set; }
        public string salesman_id { get; set; }
        public string is_refund { get; set; }
        public string origin_sheet_no { get; set; }
        /// <summary>
        /// img_urls holds all image addresses in one string field.
        /// </summary>
        public string img_urls { get; set; }
        public string to_the_code { get; set; }
        public string check_oper_id { get; set; }
        public string sheet_no { get; set; }
    }
}
