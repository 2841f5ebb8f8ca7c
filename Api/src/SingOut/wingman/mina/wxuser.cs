/*
 * Exchanges a js_code for an open_id, or for a token model, through BLL.wingman.WXUserService.
 */
using Api.Helper.Attributes;
using Api.Model.wingman;

namespace Api.SingOut.wingman.mina
{
    public class wxuser : BaseService
    {
        readonly BLL.wingman.WXUserService bll;

        public wxuser()
        {
            bll = new BLL.wingman.WXUserService(GetDBContext());
        }

        /// <summary>
        /// 临时
        /// </summary>
        /// <param name="js_code"></param>
        [NotNull]
        public void GetOpenId(string js_code)
        {
            Sing("open_id", bll.GetOpenId(js_code));
        }

        [NotNull]
        public void GetTokenFromCode(string js_code)
        {
             var model = bll.GetTokenFromCode(js_code);
            // The returned model is written out as a whole by OutputModel instead of key by key.
            OutputModel(model);
        }
    }
}
