namespace Api.Model.b2b
{
    /// <summary>
    /// Merchant (table merchant).
    /// </summary>
    public class merchant
    {
        public string mc_name { get; set; }
    }
}
