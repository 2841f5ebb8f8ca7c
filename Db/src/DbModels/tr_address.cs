/*
 * Stores one saved delivery address per row, tied to a customer by cus_no.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// Delivery address of a customer (table tr_address).
    /// </summary>
    public class tr_address
    {
        public int ads_id { get; set; }
        public string cus_no { get; set; }
        public string company { get; set; }
        public string sname { get; set; }
        public string mobile { get; set; }
        public string address { get; set; }
        /// <summary>
        /// is_default is a string flag rather than a bool.
        /// </summary>
        public string is_default { get; set; }
        public DateTime create_time { get; set; }
    }
}
