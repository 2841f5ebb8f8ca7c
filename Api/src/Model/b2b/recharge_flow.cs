/*
 * Data models for recharge records, an app's credentials, payment account settings and a user
 * profile. wxapp and wxuser can be filled from a JSON string through ReadContextByJson, one
 * property per key of the same name, while their parameterless constructors leave every field
 * null. wxapp2 has only a database-backed constructor, so each instance costs a configuration
 * query and an account query.
 */
using Api.Helper;
using Db;
using Db.DbModels;
using System;

namespace Api.Model.b2b
{
    /// <summary>
    /// 充值流水
    /// </summary>
    public class recharge_flow
    {
        public string flow_no { get; set; }
        public string openid { get; set; }
        public string cus_no { get; set; }
        public decimal amount { get; set; }
        public decimal give_amount { get; set; }
        public DateTime create_date { get; set; }
        public string status { get; set; }
        public string tran_type { get; set; }
    }

    /// <summary>
    /// 微信公众号信息
    /// </summary>
    public class wxapp
    {
        public string appid { get; set; }
        public string secret { get; set; }
        public string token { get; set; }
        public string ticket { get; set; }
        /// <summary>
        /// create_time is kept as the raw string read from JSON, not parsed into a date.
        /// </summary>
        public string create_time { get; set; }

        public wxapp() { }
        /// <summary>
        /// Each property takes the value Read returns for the key that has the same name, e.g.
        /// {"appid":"x"} sets appid to "x".
        /// </summary>
        public wxapp(string context)
        {
            ReadContextByJson rc = new ReadContextByJson(context);
            this.appid = rc.Read("appid");
            this.secret = rc.Read("secret");
            this.token = rc.Read("token");
            this.ticket = rc.Read("ticket");
            this.create_time = rc.Read("create_time");

        }
    }

    public class wxapp2
    {
        public string pay_mode { get; set; }
        public string appid { get; set; }
        public string secret { get; set; }
        public string mcid { get; set; }
        public string key { get; set; }

        /// <summary>
        /// Loads the payment settings through Db. Throws RenritroException when tr_wxpay is
        /// anything other than "1" or when no merchant_acc row exists. Any instance that is
        /// returned therefore has pay_mode "1".
        /// </summary>
        public wxapp2(DBContext Db)
        {
            // The tr_wxpay flag is checked first, so when payment is disabled the merchant_acc
            // query never runs.
            BLL.b2b.DAL_N.merchant_config mc = new BLL.b2b.DAL_N.merchant_config(Db);
            if (mc.SelectValue("tr_wxpay") != "1")
            {
                throw new Helper.Exceptions.RenritroException("未启用微信支付");
            }
            this.pay_mode = "1";
            BLL.b2b.DAL_N.merchant_acc m = new BLL.b2b.DAL_N.merchant_acc(Db);
            merchant_acc item = m.SelectById();
            if (item == null)
            {
                throw new Helper.Exceptions.RenritroException("支付帐户未初始化");
            }
            // secret and key come from separate columns, wx_secret and wx_paykey, so they are
            // distinct values.
            this.appid = item.wx_appid;
            this.secret = item.wx_secret;
            this.mcid = item.wx_mcid;
            this.key = item.wx_paykey;

        }
    }

    /// <summary>
    /// 微信用户
    /// </summary>
    public class wxuser
    {
        public string openid { get; set; }
        public string appid { get; set; }
        public string nickname { get; set; }
        public string sex { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string headimgurl { get; set; }
        public string unionid { get; set; }

        public wxuser() { }
        /// <summary>
        /// Uses the same key-per-property reading as wxapp, with the nine keys named exactly as the
        /// properties.
        /// </summary>
        public wxuser(string context)
        {
            ReadContextByJson rc = new ReadContextByJson(context);
            this.openid = rc.Read("openid");
            this.appid = rc.Read("appid");
            this.nickname = rc.Read("nickname");
            this.sex = rc.Read("sex");
            this.province = rc.Read("province");
            this.city = rc.Read("city");
            this.country = rc.Read("country");
            this.headimgurl = rc.Read("headimgurl");
            this.unionid = rc.Read("unionid");

        }
    }
}
