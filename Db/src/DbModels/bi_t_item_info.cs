namespace Db.DbModels
{
    /// <summary>
    /// Item master row (table bi_t_item_info).
    /// </summary>
    public class bi_t_item_info
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
    }
}
