/*
 * Maps a mini-program operator account: login number, name, password, type, module permissions,
 * enable flag and open_id.
 */
namespace Db.DbModels
{
    /// <summary>
    /// 小程序操作员
    /// </summary>
    public class sa_t_mobile_oper
    {
        public string oper_id { get; set; }

        public string login_no { get; set; }

        public string oper_name { get; set; }

        public string oper_pwd { get; set; }

        public string oper_type { get; set; }

        /// <summary>
        /// 模块权限，sa_t_mobile_func.func_id 以逗号分隔
        /// </summary>
        public string oper_auth { get; set; }

        /// <summary>
        /// 1 启用
        /// </summary>
        public string display_flag { get; set; }

        public string open_id { get; set; }
    }
}
