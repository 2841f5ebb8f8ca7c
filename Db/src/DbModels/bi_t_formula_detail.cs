namespace Db.DbModels
{
    /// <summary>
    /// Recipe material line (table bi_t_formula_detail). Insert writes every property as a column.
    /// </summary>
    public class bi_t_formula_detail
    {
        public string formula_no { get; set; }
        public int flow_id { get; set; }
        public string item_no { get; set; }
        public decimal qty { get; set; }
        public decimal price { get; set; }
        public string unit_no { get; set; }
        public decimal unit_factor { get; set; }
    }
}
