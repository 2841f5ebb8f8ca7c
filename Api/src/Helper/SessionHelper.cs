/*
 * Keeps the WeChat-side login state in the ASP.NET session of the current request. Each string
 * property reads and writes the session key of the same name, and MerId holds a boxed int. Without
 * a current request or session state, reads give an empty string or 0 and writes are ignored, so
 * the values persist only between calls in the same session.
 */
using System.Web;

namespace Api.Helper
{
    /// <summary>
    /// 微信端登录信息，保存在当前会话中
    /// </summary>
    public static class SessionHelper
    {
        public static string oper_id
        {
            get { return Get("oper_id"); }
            set { Set("oper_id", value); }
        }

        public static string wx_open_id
        {
            get { return Get("wx_open_id"); }
            set { Set("wx_open_id", value); }
        }

        public static string cus_level
        {
            get { return Get("cus_level"); }
            set { Set("cus_level", value); }
        }

        public static string is_branch
        {
            get { return Get("is_branch"); }
            set { Set("is_branch", value); }
        }

        public static string supcust_no
        {
            get { return Get("supcust_no"); }
            set { Set("supcust_no", value); }
        }

        public static string supcust_group
        {
            get { return Get("supcust_group"); }
            set { Set("supcust_group", value); }
        }

        public static string oper_type
        {
            get { return Get("oper_type"); }
            set { Set("oper_type", value); }
        }

        /// <summary>
        /// 商户编号，未设置时为0
        /// </summary>
        public static int MerId
        {
            // Only a stored int is read back; any other value under MerId, such as a string, reads
            // as 0.
            get { return HttpContext.Current?.Session?["MerId"] is int id ? id : 0; }
            set { if (HttpContext.Current?.Session != null) HttpContext.Current.Session["MerId"] = value; }
        }

        /// <summary>
        /// 未设置的值读作空字符串
        /// </summary>
        private static string Get(string key)
        {
            // ToString is applied on read, so a non-string stored under the same key comes back as
            // its text.
            return HttpContext.Current?.Session?[key]?.ToString() ?? "";
        }

        private static void Set(string key, string value)
        {
            if (HttpContext.Current?.Session != null)
                HttpContext.Current.Session[key] = value;
        }
    }
}
