/*
 * Serves two read-only lookups of merchant settings. Each handler builds a merchant_config over
 * the shared Db context, reads a few keys with SelectValue, and emits them through Sing along with
 * errId "0" and an empty errMsg. Neither handler takes input or writes any data.
 */
using Api.BLL.b2b.DAL_N;
using Api.Helper;
using Db;
using System.Web;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 商户
    /// </summary>
    public class merchant : BaseService
    {
        private readonly DBContext Db;
        public merchant()
        {
            Db = GetDBContext();
        }

        public void get_take_fee()
        {

            merchant_config config = new merchant_config(Db);
            string peisong_amt = config.SelectValue("peisong_amt");
            string take_fee = config.SelectValue("take_fee");
            string wx_notice = config.SelectValue("wx_notice");

            Sing("errId", "0");
            Sing("errMsg", "");
            Sing("peisong_amt", peisong_amt);
            Sing("take_fee", take_fee);
            Sing("wx_notice", wx_notice);
        }

        public void get_mer_service()
        {

            merchant_config config = new merchant_config(Db);
            string kefu_tel = config.SelectValue("kefu_tel");
            string peisong_tel = config.SelectValue("peisong_tel");
            string kefu_qrcode = config.SelectValue("kefu_qrcode");
            string full_kefu_qrcode = "";
            // The Appsetting.Imgsvr prefix is added only when a value is stored, so an empty
            // kefu_qrcode gives an empty full_kefu_qrcode rather than a bare prefix.
            if (kefu_qrcode != "")
                full_kefu_qrcode = Appsetting.Imgsvr + kefu_qrcode;

            Sing("errId", "0");
            Sing("errMsg", "");
            Sing("kefu_tel", kefu_tel);
            Sing("peisong_tel", peisong_tel);
            Sing("full_kefu_qrcode", full_kefu_qrcode);

        }
    }
}
