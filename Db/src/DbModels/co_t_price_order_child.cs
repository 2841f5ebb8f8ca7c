/*
 * Carries one co_t_price_order_child row; sheet_sort and price are value types, so Insert writes
 * them unless they are named in skip_fields.
 */
namespace Db.DbModels
{
    public class co_t_price_order_child
    {
        public string sheet_no { get; set; }

        /// <summary>
        /// 品号
        /// </summary>
        public string item_no { get; set; }

        public string unit_no { get; set; }

        public int sheet_sort { get; set; }

        public decimal price { get; set; }
    }
}
