/*
 * Salesman endpoints for the mini-program client. They bind an open id, log in and issue a token,
 * register customers, change the password and read report figures for one salesman. Account and
 * customer work goes through SalesmanService and report figures through ReportService, and both
 * are built from GetDBContext(). The caller's identity is read from _Oper, not from a session. The
 * customer-list and report reads compare the requested salesman_id with _Oper.oper_id and call
 * RenritroCant when they differ.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using System;
using System.Web;

namespace Api.SingOut.b2b.mina
{
    public class salesman : BaseService
    {
        private readonly SalesmanService bll;
        private readonly ReportService rep;
        public salesman()
        {
            // _Oper can be null when the class is constructed, so the merchant id is set only when
            // an operator is already attached; without the check, construction would fail on
            // requests that have no operator.
            if (this._Oper != null)
            {
                this._Oper.MerId = 1;
            }
            this.bll = new SalesmanService(this.GetDBContext());
            this.rep = new ReportService(this.GetDBContext());
        }
        public void verify_bind(String open_id)
        {
            String login_status, card_id;
            String vip_pass;
            // VerifyBind fills three out values, but only the status and the card id are sent
            // back; vip_pass stays on the server.
            this.bll.VerifyBind(open_id, out login_status, out card_id, out vip_pass);
            this.Sing("login_status", login_status);
            this.Sing("card_id", card_id);
        }
        [MustLogin]
        public void remove_bind(String open_id)
        {
            this.bll.RemoveBind(open_id, this._Oper.oper_id);
            // The response echoes the operator id under card_id, so the client learns which
            // account was unbound.
            this.Sing("card_id", this._Oper.oper_id);
        }
        [MustLogin]
        [NotNull]
        public void set_cus_level(String cus_no, String cus_level)
        {
            // The level is stored on the current operator object only; nothing is written through
            // the service here.
            this._Oper.cus_level = cus_level;
        }
        [NotNull]
        public void login(String card_id, String vip_pass, String is_bind, String open_id)
        {
            String salesman_id;
            this.bll.Login(open_id, card_id, vip_pass, is_bind, out salesman_id);
            // token starts empty so the response always carries the key: if Login leaves
            // salesman_id as "", AddToken is skipped and the client receives token "".
            String token = "";
            if (salesman_id != "")
                TokenHelper.AddToken(salesman_id, out token);
            this.Sing("token", token);
        }
        [NotNull]
        public void apply_customer(String cus_name, String cus_tel, String cus_mobile, String cus_idcard, String cus_area, String contact_addr, String detail_addr,
            String cus_email, String remark, String attach_img, String salesman_id)
        {
            bll.CreateCustomer(cus_name, cus_tel, cus_mobile, cus_idcard, cus_area, contact_addr, detail_addr,
                cus_email, remark, attach_img, salesman_id);
        }
        [MustLogin]
        [NotNull]
        public void get_cus_list(String salesman_id)
        {
            // A salesman may read only his own customer list; any other id goes to RenritroCant
            // before the service is queried.
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", this.bll.GetCusList(salesman_id));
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
            // The code issued by send_ver_code is checked first, and UpdatePwd runs only when
            // CheckVerCode returns true; otherwise the RenritroException stops the request before
            // the password changes.
            bool b = this.bll.CheckVerCode(this._Oper.oper_id, ver_code);
            if (!b)
                throw new RenritroException("验证码错误");
            this.bll.UpdatePwd(this._Oper.oper_id, new_vip_pass);
            this.Sing("card_id", this._Oper.oper_id);
        }
        [MustLogin]
        [NotNull]
        public void get_cus_sum(String salesman_id)
        {
            // Same ownership check as get_cus_list; each report method below repeats it before
            // making its single ReportService call.
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", rep.GetCusSum_BySaleMan(salesman_id));
        }
        [MustLogin]
        [NotNull]
        public void get_cus_balance(String salesman_id)
        {
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", rep.GetCusBalance_BySaleMan(salesman_id));
        }
        [MustLogin]
        [NotNull]
        public void get_cur_order_sum(String salesman_id)
        {
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", rep.GetCurOrderSum_BySaleMan(salesman_id));
        }
        [MustLogin]
        [NotNull]
        public void get_all_order_sum(String salesman_id)
        {
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", rep.GetAllOrderSum_BySaleMan(salesman_id));
        }
        [MustLogin]
        [NotNull]
        public void get_last_order_time(String salesman_id)
        {
            if (salesman_id != this._Oper.oper_id) RenritroCant();
            this.Sing("datas", rep.GetLastOrderTime_BySaleMan(salesman_id));
        }
        [MustLogin]
        [NotNull]
        public void get_no_stock(DateTime start_time, DateTime end_time, String supcust_no, String key)
        {
            // The date range, customer number and key go unchanged to ReportService.get_no_stock,
            // and its result is returned under datas.
            this.Sing("datas", rep.get_no_stock(start_time, end_time, supcust_no, key));
        }
    }
}
