/*
 * Customer account endpoints for the mini-program: login and unbinding, company billing details,
 * profile, password changes, balances, customer lists, and recharge and account history.
 * Everything except login needs a session. Endpoints that take cus_no compare it with the
 * session's oper_id and call RenritroCant on a mismatch. The password change by code depends on
 * call order: send_ver_code comes first, then change_pwd with the code received.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;
using System;
using System.Web;

namespace Api.SingOut.b2b.mina
{
    public class oper:BaseService
    {
        private readonly CustomerService bll;
        public oper()
        {
            this.bll = new CustomerService(this.GetDBContext());
        }
        [MustLogin]
        public void remove_bind(String open_id)
        {
            // Read from the session before the unbind call, so the reply names the account that
            // was just unbound.
            String card_id = this._Oper.oper_id;
            this.bll.RemoveBind(open_id, this._Oper.oper_id);
            this.Sing("card_id", card_id);
        }
        public void login(String card_id, String vip_pass, String is_bind, String open_id)
        {

            B2B_Oper oper_info;
            String token;
            // A false result throws 登录失败. On success, the operator's id, name, level, branch flag
            // and token go out, with oper_info and token filled through out parameters.
            bool result = this.bll.mima_b2b_Login(card_id, vip_pass, open_id, out oper_info, out token);
            if (result)
            {
                this.Sing("card_id", oper_info.oper_id);
                this.Sing("cus_name", oper_info.oper_name);
                this.Sing("cus_level", oper_info.cus_level);
                this.Sing("is_branch", oper_info.is_branch);
                this.Sing("token", token);
            }
            else
            {
                throw new RenritroException("登录失败");
            }
        }
        [MustLogin]
        [NotNull]
        public void save_company(String cus_no, String bank_user, String bank_name, String bank_no, String tax_code, string invoice_title)
        {
            if (cus_no != this._Oper.oper_id) RenritroCant();
            this.bll.SaveCompany(cus_no, bank_user, bank_name, bank_no, tax_code, invoice_title);
        }
        [MustLogin]
        public void get_company(String cus_no)
        {
            if (cus_no != this._Oper.oper_id) RenritroCant();
            String bank_user;
            String bank_name;
            String bank_no;
            String tax_code;
            String invoice_title;
            // All five values come back through out parameters and are sent under their own names,
            // after cus_no is echoed.
            this.bll.GetCompany(cus_no, out bank_user, out bank_name, out bank_no, out tax_code, out invoice_title);
            this.Sing("cus_no", cus_no);
            this.Sing("bank_user", bank_user);
            this.Sing("bank_name", bank_name);
            this.Sing("bank_no", bank_no);
            this.Sing("tax_code", tax_code);
            this.Sing("invoice_title", invoice_title);
        }
        [MustLogin]
        public void get_info()
        {
            // Looked up by supcust_no, while the reply's cus_no is oper_id. When no profile is
            // found, only cus_no is sent.
            customer cus = this.bll.GetInfo(this._Oper.supcust_no);
            this.Sing("cus_no", _Oper.oper_id);
            if (cus != null)
            {
                this.Sing("cus_level", cus.cus_level);
                this.Sing("cus_name", cus.cus_name);
                this.Sing("status", cus.status);
                // end_date is already text and goes out unchanged under the key cus_end_date.
                this.Sing("cus_end_date", cus.end_date);
                this.Sing("create_time", cus.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
                this.Sing("cus_idcard", cus.cus_idcard);
                this.Sing("cus_area", cus.cus_area);
                this.Sing("contact_address", cus.contact_address);
                this.Sing("detail_address", cus.detail_address);
                this.Sing("mobile", cus.mobile);
                this.Sing("login_no", cus.login_no);
                this.Sing("is_branch", cus.is_branch);
            }
        }
        [MustLogin]
        public void send_ver_code()
        {
            this.bll.SendVerCode(this._Oper.oper_id);
        }
        [MustLogin]
        [NotNull]
        public void change_pwd(String vip_pass, String new_vip_pass, String ver_code)
        {
            // CheckVerCode must accept the code for this oper_id. Otherwise a plain Exception with
            // 验证码错误 ends the call before UpdatePwd runs.
            bool b = this.bll.CheckVerCode(this._Oper.oper_id, ver_code);
            if (!b)
                throw new Exception("验证码错误");
            this.bll.UpdatePwd(this._Oper.oper_id, vip_pass, new_vip_pass);
            this.Sing("card_id", this._Oper.oper_id);
        }
        [MustLogin]
        [NotNull]
        public void update_pwd(String vip_pass, String new_vip_pass)
        {
            // Makes the same update as change_pwd but without a verification code; the old
            // password goes to UpdatePwd along with the new one.
            this.bll.UpdatePwd(this._Oper.oper_id, vip_pass, new_vip_pass);
            this.Sing("card_id", this._Oper.oper_id);
        }
        [MustLogin]
        [NotNull]
        public void get_balance(String cus_no)
        {
            if (cus_no != this._Oper.oper_id) RenritroCant();
            decimal balance, credit_amt;
            this.bll.GetCusBalance(cus_no, out balance, out credit_amt);
            // Both amounts are fixed to two decimals, so 12.5 becomes "12.50".
            this.Sing("balance", balance.ToString("F2"));
            this.Sing("credit_amt", credit_amt.ToString("F2"));
        }
        [MustLogin]
        [NotNull]
        public void get_group_balance(string cus_no)
        {
            if (cus_no != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", this.bll.GetGroupCusBalance(cus_no));
        }
        [MustLogin]
        [NotNull]
        public void get_cus_list(String cus_no)
        {
            if (cus_no != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", this.bll.GetCusList(cus_no));
        }
        [MustLogin]
        [NotNull]
        public void get_all_cus_list(String keyword)
        {
            this.Sing("datas", this.bll.GetAllCusList(keyword));
        }
        [MustLogin]
        public void get_pcash()
        {
            // The recharge list is keyed by supcust_no, while the recharge and account details
            // below use oper_id.
            this.Sing("datas", this.bll.GetRechargePcash(_Oper.supcust_no));
        }


        [MustLogin]
        public void get_recharge_detail()
        {
            this.Sing("datas", this.bll.GetRechargeDetail(_Oper.oper_id));
        }
        [MustLogin]
        public void get_acc_detail()
        {
            this.Sing("datas", this.bll.GetAccDetail(_Oper.oper_id));
        }
    }
}
