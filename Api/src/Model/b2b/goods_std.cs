namespace Api.Model.b2b
{
    /// <summary>
    /// Price of one goods (table goods_std).
    /// </summary>
    public class goods_std
    {
        public string goods_id { get; set; }
        public string prices { get; set; }
    }
}
