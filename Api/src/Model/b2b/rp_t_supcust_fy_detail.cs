namespace Api.Model.b2b
{
    /// <summary>
    /// Customer receivable voucher line (table rp_t_supcust_fy_detail). Insert writes every property as a column.
    /// </summary>
    public class rp_t_supcust_fy_detail
    {
        public string sheet_no { get; set; }
        public int flow_id { get; set; }
        public decimal kk_cash { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal num1 { get; set; }
        public decimal num2 { get; set; }
        public decimal num3 { get; set; }
    }
}
