/*
 * Holds one line of a B2B order, joined to its header by ord_id, with goods id, quantity, price,
 * remark and SO_detail_uuid.
 */
namespace Db.DbModels
{
    /// <summary>
    /// B2B order line (table tr_order_item).
    /// </summary>
    public class tr_order_item
    {
        public string ord_id { get; set; }
        public string goods_id { get; set; }
        public decimal qty { get; set; }
        public decimal price { get; set; }
        public string remark { get; set; }
        public string SO_detail_uuid { get; set; }
    }
}
