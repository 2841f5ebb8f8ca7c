/*
 * Holds the logged-in operator's identity and account fields; MerId is the only int and every
 * other field is a string.
 */
using System.Web;

namespace Api.Model
{
    public class LoginUser_Info
    {
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string oper_type { get; set; }
        public string is_branch { get; set; }
        public string cus_level { get; set; }
        public string supcust_no { get; set; }
        public string supcust_group { get; set; }
        public int MerId { get; set; }

        public string wx_open_id { get; set; }
        public string display_flag { get; set; }
    }
}
