/*
 * Salesman endpoints for the WeChat client, the session-based counterpart of the mini-program
 * salesman class. They bind an open id, log in, register customers, change the password and read
 * report figures for one salesman. verify_bind and login put the salesman id into
 * SessionHelper.oper_id, and the customer-list and report calls compare the requested salesman_id
 * with it, calling RenritroCant when they differ. Account work goes through SalesmanService and
 * report figures through ReportService.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db.DbModels;
using System;
using Api.Model.b2b;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Db;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    ///     销售员接口
    /// </summary>
    public class salesman : BaseService
    {
        private readonly SalesmanService bll;
        private readonly ReportService rep;

        public salesman()
        {
            // MerId is set here unconditionally, unlike the mini-program class, which sets it only
            // when an operator exists.
            SessionHelper.MerId = 1;
            bll = new SalesmanService(GetDBContext());
            rep = new ReportService(GetDBContext());
        }

        /// <summary>
        /// 验证用户信息
        /// </summary>
        /// <param name="open_id"></param>
        public void verify_bind(string open_id)
        {
            string login_Status = "", sale_id = "", vip_pass = "";
            bll.VerifyBind(open_id, out login_Status, out sale_id, out vip_pass);
            // Only status "1" fills the session: it records the salesman id, the open id and
            // oper_type "2", a field that the customer logins in oper do not set.
            if (login_Status.Equals("1"))
            {
                SessionHelper.oper_id = sale_id;
                SessionHelper.wx_open_id = open_id;
                SessionHelper.oper_type = "2";
            }
            // The status and the id are sent for every outcome.
            Sing("login_status", login_Status);
            Sing("card_id", sale_id);
        }


        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="open_id"></param>
        [MustLogin]
        public void remove_bind(string open_id)
        {
            bll.RemoveBind(open_id, SessionHelper.oper_id);
            // Sing receives the id before the session is cleared, so the response still reports
            // the unbound salesman.
            Sing("card_id", SessionHelper.oper_id);
            SessionHelper.oper_id = "";
        }

        /// <summary>
        /// 选择客户等级（订货会）
        /// </summary>
        /// <param name="cus_no"></param>
        /// <param name="cus_level"></param>
        [NotNull]
        public void set_cus_level(string cus_no, string cus_level)
        {
            // The level is kept in the session, where goods queries such as get_cls_goods read it
            // from SessionHelper.cus_level.
            SessionHelper.cus_level = cus_level;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="card_id"></param>
        /// <param name="vip_pass"></param>
        /// <param name="is_bind"></param>
        /// <param name="open_id"></param>
        [NotNull]
        public void login(string card_id, string vip_pass, string is_bind, string open_id)
        {
            string new_card_id;
            // Login returns the salesman id through new_card_id. Unlike the mini-program version,
            // no token is issued and nothing is sent back, so the login is carried by the session
            // alone.
            bll.Login(open_id, card_id, vip_pass, is_bind, out new_card_id);
            SessionHelper.wx_open_id = open_id;
            SessionHelper.oper_id = new_card_id;
        }

        /// <summary>
        /// 申请客户
        /// </summary>
        /// <param name="cus_name"></param>
        /// <param name="cus_tel"></param>
        /// <param name="cus_mobile"></param>
        /// <param name="cus_idcard"></param>
        /// <param name="cus_area"></param>
        /// <param name="contact_addr"></param>
        /// <param name="detail_addr"></param>
        /// <param name="cus_email"></param>
        /// <param name="remark"></param>
        /// <param name="attach_img"></param>
        /// <param name="salesman_id"></param>
        [NotNull]
        public void apply_customer(string cus_name, string cus_tel, string cus_mobile, string cus_idcard, string cus_area, string contact_addr, string detail_addr, string cus_email, string remark, string attach_img, string salesman_id)
        {
            // CreateCustomer receives the eleven request values in parameter order, and no value
            // is sent back.
            bll.CreateCustomer(cus_name, cus_tel, cus_mobile, cus_idcard, cus_area, contact_addr, detail_addr, cus_email, remark, attach_img, salesman_id);
        }

        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <param name="salesman_id"></param>
        [MustLogin]
        [NotNull]
        public void get_cus_list(string salesman_id)
        {
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetCusList(salesman_id));
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        [MustLogin]
        public void send_ver_code()
        {
            bll.SendVerCode(SessionHelper.oper_id);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        [MustLogin]
        [NotNull]
        public void change_pwd(string vip_pass, string new_vip_pass, string ver_code)
        {
            // The code issued by send_ver_code must match before UpdatePwd receives the new
            // password.
            if (!bll.CheckVerCode(SessionHelper.oper_id, ver_code))
            {
                throw new Helper.Exceptions.RenritroException("验证码错误");
            }
            bll.UpdatePwd(SessionHelper.oper_id, new_vip_pass);
            Sing("card_id", SessionHelper.oper_id);
        }

        /// <summary>
        /// 获取客户总数量
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cus_sum(string salesman_id)
        {
            // Each report method follows the same pattern: the ownership check, then a single
            // ReportService call whose result is returned under datas.
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", rep.GetCusSum_BySaleMan(salesman_id));
        }

        /// <summary>
        /// 客户总采购总金额
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cus_balance(string salesman_id)
        {
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", rep.GetCusBalance_BySaleMan(salesman_id));
        }

        /// <summary>
        /// 当月销售额
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cur_order_sum(string salesman_id)
        {
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", rep.GetCurOrderSum_BySaleMan(salesman_id));
        }

        /// <summary>
        /// 全部销售额
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_all_order_sum(string salesman_id)
        {
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", rep.GetAllOrderSum_BySaleMan(salesman_id));
        }

        /// <summary>
        /// 最后下单时间
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_last_order_time(string salesman_id)
        {
            if (salesman_id != SessionHelper.oper_id) RenritroCant();
            Sing("datas", rep.GetLastOrderTime_BySaleMan(salesman_id));
        }

        /// <summary>
        /// 获取缺货列表
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <param name="supcust_no"></param>
        /// <param name="key"></param>
        [MustLogin]
        [NotNull]
        public void get_no_stock(DateTime start_time, DateTime end_time, string supcust_no, string key)
        {
            // The date range, customer number and key are passed unchanged to
            // ReportService.get_no_stock.
            Sing("datas", rep.get_no_stock(start_time, end_time, supcust_no, key));
        }
    }
}
