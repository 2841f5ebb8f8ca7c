namespace Db.DbModels
{
    /// <summary>
    /// Shopping cart line (table tr_shopcart).
    /// </summary>
    public class tr_shopcart
    {
        public string goods_id { get; set; }
        public decimal qty { get; set; }
    }
}
