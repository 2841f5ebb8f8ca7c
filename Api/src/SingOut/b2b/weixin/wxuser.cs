/*
 * Runs WeChat scan tasks: create_task and create_task_shop each return a new task_no with an
 * appid, and the other calls look up a WeChat user by that task_no or by open_id. None of these
 * methods carries MustLogin, and neither does the class.
 */
using Api.Helper;
using Api.BLL.b2b;
using Api.Helper.Attributes;

// ReSharper disable once CheckNamespace
namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 用户管理
    /// </summary>
    public class wxuser : BaseService
    {
        private readonly WXUserService bll;

        public wxuser()
        {
            bll = new WXUserService(GetDBContext());
        }

        /// <summary>
        /// 创建扫码登记任务
        /// </summary>
        public void create_task()
        {
            string task_no, appid;
            bll.create_task(out task_no, out appid);
            Sing("task_no", task_no);
            Sing("appid", appid);
        }

        /// <summary>
        /// 查询微信用户信息
        /// </summary>
        /// <param name="task_no">任务编号</param>
        [NotNull]
        public void get_wx_info(string task_no)
        {
            string wx_head_url, wx_nick_name, open_id;
            // One task_no yields the head image address, nickname and open id together.
            bll.get_wx_info(task_no, out wx_head_url, out wx_nick_name, out open_id);
            Sing("wx_head_url", wx_head_url);
            Sing("wx_nick_name", wx_nick_name);
            Sing("open_id", open_id);

        }

        /// <summary>
        /// 查询微信用户信息
        /// </summary>
        /// <param name="task_no">任务编号</param>
        [NotNull]
        public void get_wx_shop_info(string task_no)
        {
            string open_id;
            // The shop variant returns only the open id for the task.
            bll.get_wx_shop_info(task_no, out  open_id);
            Sing("open_id", open_id);
        }

        /// <summary>
        /// get_wx_info_by_open_id
        /// </summary>
        /// <param name="open_id"></param>
        [NotNull]
        public void get_wx_info_by_open_id(string open_id)
        {
            string wx_head_url, wx_nick_name;
            // Looking up by open_id returns the head image address and nickname but no task data.
            bll.get_wx_info_by_open_id(open_id, out wx_head_url, out wx_nick_name);
            Sing("wx_head_url", wx_head_url);
            Sing("wx_nick_name", wx_nick_name);
        }

        /// <summary>
        /// 创建扫店铺二维码
        /// </summary>
        public void create_task_shop()
        {
            // Gives the same outputs as create_task, but the task comes from the service's
            // create_task_shop.
            string task_no, appid;
            bll.create_task_shop(out task_no, out appid);
            Sing("task_no", task_no);
            Sing("appid", appid);
        }
    }
}
