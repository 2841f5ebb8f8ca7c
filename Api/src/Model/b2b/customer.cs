/*
 * Plain data holder for one customer's profile; get_info copies each property into the reply under
 * its own name, except end_date, which goes out as cus_end_date.
 */
using System;

namespace Api.Model.b2b
{
    /// <summary>
    /// Customer profile as read from the view v_customer.
    /// </summary>
    public class customer
    {
        public string cus_name { get; set; }
        public string cus_level { get; set; }
        public string status { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// Unlike the text end_date, this is a real DateTime, which get_info formats as "yyyy-MM-dd
        /// HH:mm:ss".
        /// </summary>
        public DateTime create_time { get; set; }
        public string cus_idcard { get; set; }
        public string cus_area { get; set; }
        public string contact_address { get; set; }
        public string detail_address { get; set; }
        public string mobile { get; set; }
        public string login_no { get; set; }
        public string is_branch { get; set; }
    }
}
