/*
 * Customer account endpoints, all served through CustomerService. They cover open-id binding,
 * WeChat and PC login, company and invoice details, the profile, password changes, balances,
 * customer lists, and recharge and account history. verify_bind, login and pc_login fill
 * SessionHelper with oper_id, supcust_no, supcust_group, cus_level, is_branch and wx_open_id, and
 * later calls read those values. Methods that take cus_no compare it with SessionHelper.oper_id
 * and call RenritroCant when they differ.
 */
using System;
using Api.BLL.b2b;
using Api.Helper;
using Api.Model.b2b;
using Db.DbModels;
using Api.Helper.Attributes;
using Db;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 客户管理，用户登录、绑定、修改密码等
    /// </summary>
    public class oper : BaseService
    {
        private readonly CustomerService bll;
        public oper()
        {
            bll = new CustomerService(GetDBContext());

            // MerId is set to 1 each time the class is constructed, before any handler runs, so
            // every method here sees merchant 1.
            SessionHelper.MerId = 1;
        }

        /// <summary>
        /// 前台传过来的openID先去进行绑定查询，返回登录状态
        /// </summary>
        /// <param name="open_id"></param>
        [NotNull]
        public void verify_bind(string open_id)
        {
            string login_status, card_id, vip_pass, cus_level, is_branch, supcust_group;
            
            // VerifyBind reports through seven out values, and login_status "1" is the only status
            // that fills the session.
            bll.VerifyBind(open_id, out login_status, out card_id, out vip_pass, out cus_level, out is_branch, out supcust_group);
            if (login_status.Equals("1"))
            {
                vip_pass = vip_pass.ToUpper();

                SessionHelper.oper_id = card_id;
                // For a bound open id the card id also serves as supcust_no, whereas login and
                // pc_login take supcust_no from the customer record.
                SessionHelper.supcust_no = card_id;
                SessionHelper.wx_open_id = open_id;
                SessionHelper.cus_level = cus_level;
                SessionHelper.is_branch = is_branch;
                SessionHelper.supcust_group = supcust_group;
            }

            // These keys are sent whatever the status, so an unbound open id still receives
            // login_status and whatever values the out parameters hold.
            Sing("login_status", login_status);
            Sing("card_id", card_id);
            Sing("cus_level", cus_level);
            Sing("is_branch", is_branch);
        }


        /// <summary>
        /// 解除绑定，需校验登录状态
        /// </summary>
        /// <param name="open_id"></param>
        [MustLogin]
        public void remove_bind(string open_id)
        {
            // The id is saved before the session is cleared, so the response can still report
            // which card was unbound.
            string oper_id = SessionHelper.oper_id;
            bll.RemoveBind(open_id, SessionHelper.oper_id);
            // Only oper_id is cleared; the other session values stay until the next login
            // overwrites them.
            SessionHelper.oper_id = "";
            Sing("card_id", oper_id);
        }

        /// <summary>
        /// 登录并绑定
        /// </summary>
        /// <param name="card_id"></param>
        /// <param name="vip_pass"></param>
        /// <param name="is_bind"></param>
        /// <param name="open_id"></param>
        [NotNull]
        public void login(string card_id, string vip_pass, string is_bind, string open_id)
        {
            B2B_Oper custinfo;
            // The password is uppercased before Login, so the service compares an upper-case
            // value; pc_login passes the password unchanged.
            bll.Login(card_id, vip_pass.ToUpper(), open_id, is_bind, out custinfo);

            // Login returns custinfo through its out parameter, and its fields replace all six
            // session values, so switching accounts leaves none of the previous customer's values
            // behind.
            SessionHelper.wx_open_id = open_id;
            SessionHelper.oper_id = custinfo.oper_id;

            SessionHelper.cus_level = custinfo.cus_level;
            SessionHelper.is_branch = custinfo.is_branch;
            SessionHelper.supcust_no = custinfo.supcust_no;
            SessionHelper.supcust_group = custinfo.supcust_group;

            Sing("card_id", custinfo.oper_id);
            Sing("cus_level", custinfo.cus_level);
            Sing("is_branch", custinfo.is_branch);
        }

        [NotNull]
        public void pc_login(string card_id, string vip_pass)
        {
            B2B_Oper custinfo;
            bll.PCLogin(card_id, vip_pass, out custinfo);

            // A PC login has no open id, so wx_open_id receives the operator id instead.
            SessionHelper.wx_open_id = custinfo.oper_id;
            SessionHelper.oper_id = custinfo.oper_id;
            SessionHelper.cus_level = custinfo.cus_level;
            SessionHelper.is_branch = custinfo.is_branch;
            SessionHelper.supcust_no = custinfo.supcust_no;
            SessionHelper.supcust_group = custinfo.supcust_group;

            Sing("card_id", custinfo.oper_id);
            Sing("cus_level", custinfo.cus_level);
            Sing("is_branch", custinfo.is_branch);
        }

        [MustLogin]
        [NotNull]
        public void save_company(string cus_no, string bank_user, string bank_name, string bank_no, string tax_code, string invoice_title)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            bll.SaveCompany(cus_no, bank_user, bank_name, bank_no, tax_code, invoice_title);
        }
        [MustLogin]
        public void get_company(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            string bank_user, bank_name, bank_no, tax_code, invoice_title;
            // GetCompany fills five out values, which are echoed together with cus_no.
            bll.GetCompany(cus_no, out bank_user, out bank_name, out bank_no, out tax_code, out invoice_title);

            Sing("cus_no", cus_no);
            Sing("bank_user", bank_user);
            Sing("bank_name", bank_name);
            Sing("bank_no", bank_no);
            Sing("tax_code", tax_code);
            Sing("invoice_title", invoice_title);
        }
        /// <summary>
        /// 获取个人信息
        /// </summary>
        [MustLogin]
        public void get_info()
        {
            // The profile is looked up by supcust_no rather than oper_id, and cus_no in the
            // response is always the session's oper_id.
            customer m = bll.GetInfo(SessionHelper.supcust_no);
            Sing("cus_no", SessionHelper.oper_id);
            // When no record is found, only cus_no is returned.
            if (m != null)
            {
                Sing("cus_level", m.cus_level);
                Sing("cus_name", m.cus_name);
                Sing("status", m.status);
                Sing("cus_end_date", m.end_date);
                // create_time is formatted with a 24-hour clock, down to the second.
                Sing("create_time", m.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
                Sing("cus_idcard", m.cus_idcard);
                Sing("cus_area", m.cus_area);
                Sing("contact_address", m.contact_address);
                Sing("detail_address", m.detail_address);
                Sing("mobile", m.mobile);
                Sing("login_no", m.login_no);
                Sing("is_branch", m.is_branch);
            }
        }

        /// <summary>
        /// 发送重设密码验证码
        /// </summary>
        [MustLogin]
        public void send_ver_code()
        {
            bll.SendVerCode(SessionHelper.oper_id);
        }

        /// <summary>
        /// 用户修改密码
        /// </summary>
        [MustLogin]
        [NotNull]
        public void change_pwd(string vip_pass, string new_vip_pass, string ver_code)
        {
            // send_ver_code must run first to issue the code; a wrong code throws before UpdatePwd
            // runs. Both the old and the new password are passed on.
            bool checkcode = bll.CheckVerCode(SessionHelper.oper_id, ver_code);
            if (!checkcode) throw new Exception("验证码错误");

            bll.UpdatePwd(SessionHelper.oper_id, vip_pass, new_vip_pass);
            Sing("card_id", SessionHelper.oper_id);
        }

        /// <summary>
        /// 用户修改密码(不接收短信验证吗)
        /// </summary>
        [MustLogin]
        [NotNull]
        public void update_pwd(string vip_pass, string new_vip_pass)
        {
            // Same update as change_pwd, but without the verification-code step.
            bll.UpdatePwd(SessionHelper.oper_id, vip_pass, new_vip_pass);
            Sing("card_id", SessionHelper.oper_id);
        }

        /// <summary>
        /// 获取客户余额及信用额度
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_balance(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            decimal balance, credit_amt;
            bll.GetCusBalance(cus_no, out balance, out credit_amt);
            // "F2" fixes two decimals: 12.5 becomes "12.50" and 3 becomes "3.00".
            Sing("balance", balance.ToString("F2"));
            Sing("credit_amt", credit_amt.ToString("F2"));
        }

        /// <summary>
        /// 获取组内客户余额
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_group_balance(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetGroupCusBalance(cus_no));
        }

        /// <summary>
        /// 获取客户列表
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cus_list(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetCusList(cus_no));
        }

        /// <summary>
        /// 按关键字获取所有客户
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_all_cus_list(string keyword)
        {
            // The search is by keyword alone; no session value is passed.
            Sing("datas", bll.GetAllCusList(keyword));
        }

        /// <summary>
        /// 获取充值信息
        /// </summary>
        [MustLogin]
        public void get_pcash()
        {
            // Recharge information is read for the session's oper_id; the account history calls
            // below do the same.
            Sing("datas", bll.GetRechargePcash(SessionHelper.oper_id));
        }

        /// <summary>
        /// 获取充值明细
        /// </summary>
        [MustLogin]
        public void get_recharge_detail()
        {
            Sing("datas", bll.GetRechargeDetail(SessionHelper.oper_id));
        }

        /// <summary>
        /// 获取账户明细
        /// </summary>
        [MustLogin]
        public void get_acc_detail()
        {
            Sing("datas", bll.GetAccDetail(SessionHelper.oper_id));
        }

    }
}
