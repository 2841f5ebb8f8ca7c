/*
 * Exposes application settings as static read-only properties on a struct that has no instance
 * state. Most properties return the string stored under one key of the config file's appSettings
 * section, or null when that key is absent. Start_shop_time and End_shop_time work differently:
 * each read builds a DBContext from Conn, asks merchant_config for a stored value and normalises
 * it. Those two times feed CheckLoginTime.check_login.
 */
using Api.BLL.b2b.DAL_N;
using System;
using System.Configuration;

namespace Api.Helper
{
    public struct Appsetting
    {
        public static string Imgsvr => ConfigurationManager.AppSettings["imgsvr"];
        public static string B2B_Imgsvr => ConfigurationManager.AppSettings["b2b_imgsvr"];
        public static string ImgUploadsvr => ConfigurationManager.AppSettings["imguploadsvr"];
        /// <summary>
        /// Conn is the value the shop-time properties below pass to DBContext, so it must hold a
        /// usable connection string for them to work.
        /// </summary>
        public static string Conn => ConfigurationManager.AppSettings["conn"];
        public static string Conn2 => ConfigurationManager.AppSettings["conn2"];
        public static string Conn3 => ConfigurationManager.AppSettings["conn3"];
        public static string Send_url => ConfigurationManager.AppSettings["send_url"];
        public static string Wxsvr => ConfigurationManager.AppSettings["wxsvr"];
        //微信接口地址（https://api.weixin.qq.com）
        public static string Wx_api => ConfigurationManager.AppSettings["wx_api"];
        //微信支付接口地址（https://api.mch.weixin.qq.com）
        public static string Wxpay_api => ConfigurationManager.AppSettings["wxpay_api"];
        //微信支付回调地址
        public static string Pay_notify_url => ConfigurationManager.AppSettings["pay_notify_url"];
        //终端IP
        public static string Client_ip => ConfigurationManager.AppSettings["client_ip"];
        //微信支付商户号
        public static string Mc_id => ConfigurationManager.AppSettings["mc_id"];

        //用户
        public static string Uid => ConfigurationManager.AppSettings["uid"];

        //短信发送
        public static string Sms_api => ConfigurationManager.AppSettings["sms_api"];

        //主动发货
        public static string AutoPass => ConfigurationManager.AppSettings["autopass"];

        //开发测试
        public static string test_open_id => ConfigurationManager.AppSettings["test_open_id"];

        /// <summary>
        /// No caching: each get opens a new DBContext and queries merchant_config for "start_time",
        /// so every call hits the database.
        /// </summary>
        public static string Start_shop_time
        {
            get
            {
                merchant_config mc = new merchant_config(new Db.DBContext(Conn));
                string time= mc.SelectValue("start_time");
                // A full-width colon is swapped for an ASCII one, so a stored "08：30" becomes
                // "08:30" and DateTime.TryParse in CheckLoginTime can read it.
                time = time.Replace("：", ":");
                // An empty stored value falls back to "00:10", so a result always exists even when
                // nothing is configured.
                if (time == "")
                {
                    time = "00:10";
                }
                return time;
            }
        }
        /// <summary>
        /// Same steps as Start_shop_time, but it reads "end_time" and falls back to "20:30" when
        /// that value is empty.
        /// </summary>
        public static string End_shop_time
        {
            get
            {
                merchant_config mc = new merchant_config(new Db.DBContext(Conn));
                string time= mc.SelectValue("end_time");
                time = time.Replace("：", ":");
                if (time == "")
                {
                    time = "20:30";
                }
                return time;
            }
        }


        /// <summary>
        /// K+APP端应用id
        /// </summary>
        public static string App_id => ConfigurationManager.AppSettings["app_id"];
        /// <summary>
        /// K+APP端应用秘钥
        /// </summary>
        public static string App_secret => ConfigurationManager.AppSettings["app_secret"];

        /// <summary>
        /// B2B应用id
        /// </summary>
        public static string B2B_App_id => ConfigurationManager.AppSettings["b2b_app_id"];
        /// <summary>
        /// B2B应用秘钥
        /// </summary>
        public static string B2B_App_secret => ConfigurationManager.AppSettings["b2b_app_secret"];


        /// <summary>
        /// 支付宝软固定码
        /// </summary>
        public static string Fuhe => ConfigurationManager.AppSettings["fuhe"];
    }
}
