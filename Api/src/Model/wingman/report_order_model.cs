/*
 * Holds an item number, a unit and a decimal price, all as plain properties.
 */
namespace Api.Model.wingman
{
    public class report_order_model
    {
        public string item_no { get; set; }

        public string unit_no { get; set; }

        public decimal price { get; set; }
    }
}
