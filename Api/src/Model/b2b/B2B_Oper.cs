namespace Api.Model.b2b
{
    /// <summary>
    /// B2B login: a mobile operator with the customer it is bound to.
    /// </summary>
    public class B2B_Oper
    {
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string oper_pwd { get; set; }
        public string open_id { get; set; }
        public string supcust_no { get; set; }
        public string cus_level { get; set; }
        public string is_branch { get; set; }
        public string supcust_group { get; set; }
    }
}
