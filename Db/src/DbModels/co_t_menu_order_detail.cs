namespace Db.DbModels
{
    /// <summary>
    /// Daily menu booking line (table co_t_menu_order_detail). Insert writes every property as a column.
    /// </summary>
    public class co_t_menu_order_detail
    {
        public string sheet_no { get; set; }
        public int flow_id { get; set; }
        public string formula_no { get; set; }
        public decimal qty { get; set; }
        public string menu_type { get; set; }
        public string use_type { get; set; }
    }
}
