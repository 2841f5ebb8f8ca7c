namespace Api.Model.b2b
{
    /// <summary>
    /// Template message setting of a merchant (table message_pars).
    /// </summary>
    public class message_pars
    {
        public string template_id { get; set; }
        public string title { get; set; }
    }
}
