namespace Db.DbModels
{
    /// <summary>
    /// Banner (table ad); goods_ids lists goods_no values split by commas.
    /// </summary>
    public class ad
    {
        public string ad_id { get; set; }
        public string ad_name { get; set; }
        public string ad_text { get; set; }
        public string title_img { get; set; }
        public string detail_img { get; set; }
        public string goods_ids { get; set; }
    }
}
