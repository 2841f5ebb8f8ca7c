/*
 * Plain data holder for one goods item, read back by the goods and ad endpoints.
 */
namespace Api.Model.b2b
{
    /// <summary>
    /// Goods (table goods). The detail reply outputs every property; price is the customer's sale price text.
    /// </summary>
    public class goods
    {
        public string goods_id { get; set; }
        public string goods_no { get; set; }
        public string cls_id { get; set; }
        public string goods_name { get; set; }
        public string barcode { get; set; }
        public string goods_size { get; set; }
        public string product_area { get; set; }
        public string unit_no { get; set; }
        public decimal item_pack { get; set; }
        public decimal sale_price { get; set; }
        /// <summary>
        /// This is text, unlike the decimal sale_price; the ad endpoint copies this one into its
        /// "prices" column.
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// A relative path; ad.select adds the image server prefix only when the path is non-empty.
        /// </summary>
        public string small_img_url { get; set; }
        public string large_img_url { get; set; }
        /// <summary>
        /// Comma-separated relative image paths, which get_goods_detail prefixes with the image
        /// server address.
        /// </summary>
        public string detail_img_url { get; set; }
        public string group_type { get; set; }
        public string group_main_item_no { get; set; }
        public string is_collect { get; set; }
        public decimal qty { get; set; }
        public decimal stock_qty { get; set; }
    }
}
