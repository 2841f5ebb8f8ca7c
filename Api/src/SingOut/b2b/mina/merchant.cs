/*
 * Reads merchant-wide settings from the merchant_config store and passes each one to Sing as its
 * own field, with errId "0" and an empty errMsg on every reply. Each method opens its own
 * DBContext from Appsetting.Conn rather than using the base service's context, and reads the keys
 * one at a time through SelectValue.
 */
using Api.BLL.b2b;
using Api.BLL.b2b.DAL_N;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Db;
using System;
using System.Web;

namespace Api.SingOut.b2b.mina
{
    public class merchant:BaseService
    {
        /// <summary>
        /// 企业上门自取和门店配送参数
        /// </summary>
        public void get_take_fee()
        {
            DBContext db = new DBContext(Appsetting.Conn);
            merchant_config config = new merchant_config(db);
            String peisong_amt = config.SelectValue("peisong_amt");
            String take_fee = config.SelectValue("take_fee");
            String wx_notice = config.SelectValue("wx_notice");

            this.Sing("errId", "0");
            this.Sing("errMsg", "");

            this.Sing("peisong_amt", peisong_amt);
            this.Sing("take_fee", take_fee);
            this.Sing("wx_notice", wx_notice);
        }
    
        /// <summary>
        /// 企业客服参数
        /// </summary>
            public void get_mer_service()
        {
            DBContext db = new DBContext(Appsetting.Conn);
            merchant_config config = new merchant_config(db);
            String kefu_tel = config.SelectValue("kefu_tel");
            String peisong_tel = config.SelectValue("peisong_tel");
            String img_kefu_qrcode = config.SelectValue("kefu_qrcode");
            // The QR code setting holds a relative path. Only a non-empty value gets the
            // Appsetting.Imgsvr prefix, so "q.png" becomes Imgsvr + "q.png", while an empty
            // setting stays empty in full_kefu_qrcode.
            String kefu_qrcode = "";
            if (img_kefu_qrcode != "")
                kefu_qrcode = Appsetting.Imgsvr + img_kefu_qrcode;
            this.Sing("errId", "0");
            this.Sing("errMsg", "");

            this.Sing("kefu_tel", kefu_tel);
            this.Sing("peisong_tel", peisong_tel);
            this.Sing("full_kefu_qrcode", kefu_qrcode);
        }
    }
}
