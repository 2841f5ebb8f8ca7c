/*
 * Logs an operator in and returns a token with identity fields, and lists an operator's auth
 * entries, through BLL.wingman.OperService.
 */
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;

namespace Api.SingOut.wingman.mina
{
    public class oper : BaseService
    {
        readonly BLL.wingman.OperService bll;

        public oper()
        {
            bll = new BLL.wingman.OperService(GetDBContext());
        }

        [NotNull]
        public void login(string oper_id, string oper_pwd, string openid)
        {
            sa_t_mobile_oper o;
            bi_t_supcust_info sup;
            // Login returns the token and fills the operator and the linked supplier through out
            // parameters.
            var token = bll.Login(oper_id, oper_pwd, openid, out o, out sup);

            Sing("login_no", o.login_no);
            Sing("token", token);
            Sing("oper_id", o.oper_id);
            Sing("oper_name", o.oper_name);
            // sup may be null, in which case empty strings are sent for both supplier fields.
            Sing("supcust_no", sup?.supcust_no ?? "");
            Sing("sup_name", sup?.sup_name ?? "");

        }

        [NotNull]
        public void GetAuth(string oper_id)
        {
            Sing("list", bll.GetAuth(oper_id));
        }
    }
}
