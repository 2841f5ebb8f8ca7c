/*
 * Holds voucher data for one item and supplier: up to four image URLs, a voucher number and
 * ms_other, all stored as strings.
 */
namespace Api.Model.wingman
{
    public class GetVercherMod
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string voucher_url1 { get; set; }
        public string voucher_url2 { get; set; }
        public string voucher_url3 { get; set; }
        public string voucher_url4 { get; set; }
        public string voucher_no { get; set; }
        public string ms_other { get; set; }
    }
}
