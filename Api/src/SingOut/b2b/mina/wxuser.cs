/*
 * Wraps WXUserService for WeChat user lookups: creating a task with its appid, reading the head
 * image, nickname or open_id tied to a task_no, reading profile data by open_id, and resolving an
 * open_id from a js_code. Each method passes its input straight to the service and returns the out
 * values as separate fields.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using System;

namespace Api.SingOut.b2b.mina
{
    public class wxuser:BaseService
    {
        private readonly WXUserService bll;
        public wxuser()
        {
            this.bll = new WXUserService(this.GetDBContext());
        }

        public void create_task()
        {
            String task_no, appid;

            // create_task and create_task_shop both return a task_no and an appid. They differ
            // only in which service method they call.
            this.bll.create_task(out task_no, out appid);
            this.Sing("task_no", task_no);
            this.Sing("appid", appid);
        }
        [NotNull]
        public void get_wx_info(String task_no)
        {
            String wx_head_url;
            String wx_nick_name;
            String open_id;
            this.bll.get_wx_info(task_no, out wx_head_url, out wx_nick_name, out open_id);
            this.Sing("wx_head_url", wx_head_url);
            this.Sing("wx_nick_name", wx_nick_name);
            this.Sing("open_id", open_id);
        }
        [NotNull]
        public void get_wx_shop_info(String task_no)
        {
            String open_id;
            this.bll.get_wx_shop_info(task_no, out open_id);
            this.Sing("open_id", open_id);
        }
        [NotNull]
        public void get_wx_info_by_open_id(String open_id)
        {
            String wx_head_url;
            String wx_nick_name;
            this.bll.get_wx_info_by_open_id(open_id, out wx_head_url, out wx_nick_name);
            this.Sing("wx_head_url", wx_head_url);
            this.Sing("wx_nick_name", wx_nick_name);
        }
        public void create_task_shop()
        {
            String task_no, appid;

            this.bll.create_task_shop(out task_no, out appid);
            this.Sing("task_no", task_no);
            this.Sing("appid", appid);

        }


        public void GetOpenId(String js_code)
        {
            // When Appsetting.test_open_id is non-empty, that fixed open_id is returned for every
            // caller and js_code is ignored. Otherwise the service resolves js_code.
            if (!string.IsNullOrEmpty(Appsetting.test_open_id))
            {
                this.Sing("open_id", Appsetting.test_open_id);
            }
            else
            {
                this.Sing("open_id", this.bll.GetOpenId(js_code));
            }
        }
    }
}
