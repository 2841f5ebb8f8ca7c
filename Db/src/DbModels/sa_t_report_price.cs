/*
 * Records a new price reported by an operator for an item, with its creation time, up to three
 * image URLs and a location.
 */
using System;


namespace Db.DbModels
{
    public class sa_t_report_price
    {
        public int Id { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string oper_id { get; set; }
        public decimal newprice { get; set; }
        public DateTime createDate { get; set; }
        public string img_url1 { get; set; }
        public string img_url2 { get; set; }
        public string img_url3 { get; set; }
        /// <summary>
        /// Latitude and longitude are kept as strings, so nothing here checks their range or
        /// format.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
    }
}
