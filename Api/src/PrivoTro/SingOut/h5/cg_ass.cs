/*
 * Sets up the services for the cg_ass endpoints and lets a purchase assistant log in to get a
 * token.
 */
using Api;
using Api.BLL.wingman;
using Api.Helper.Attributes;
using Api.Model;
using Api.Model.wingman;
using Db.DbModels;
using Db.Mode;
using Newtonsoft.Json;
using System.Web;

namespace PrivoTro.SingOut.h5
{
    public partial class cg_ass : BaseService
    {
        OperService operBll;
        public cg_ass()
        {
            operBll = new OperService(GetDBContext());
            bll = new NewCgAssService(_Db);
        }

        /// <summary>
        /// 采购助理登录
        /// </summary>
        /// <param name="oper_id">登录账号</param>
        /// <param name="pwd">登录密码</param>
        [NotNull]
        public void login(string oper_id, string pwd)
        {
            // Needs no prior login. The service returns the operator and sets the token through an
            // out parameter, and the token is sent back as ctoken.
            var result = operBll.Sup_Coordinate_Login(oper_id, pwd, out string token);
            Sing("oper_id", result.oper_id);
            Sing("oper_name", result.oper_name);
            Sing("ctoken", token);
        }
    }
}
