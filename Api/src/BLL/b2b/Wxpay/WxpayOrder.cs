/*
 * Places a WeChat Pay NATIVE unified order. The parameters are collected in ordinal key order,
 * signed with the merchant pay key, wrapped as CDATA XML and posted. The reply is checked at two
 * levels before the prepay id and QR code content are handed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Api.Helper;

namespace Api.BLL.b2b.Wxpay
{
    /// <summary>
    /// Places WeChat Pay unified orders signed with the merchant key.
    /// </summary>
    public class WxpayOrder
    {
        readonly WxpayConfig config;

        public WxpayOrder(WxpayConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// sign = upper-case MD5 of k=v&amp;... in ASCII key order (empty values left out) + &amp;key=paykey
        /// </summary>
        private string Sign(SortedDictionary<string, string> pars)
        {
            // Empty or null values are dropped before signing, and the pay key is appended last,
            // outside the sorted pairs.
            string s = string.Join("&", pars.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value));
            return MD5Helper.ToMD5(s + "&key=" + config.paykey);
        }

        /// <summary>
        /// 扫码支付(NATIVE)下单：amount 为元，true 时 qrcode_url 为二维码内容
        /// </summary>
        public bool Pay4Qrcode(string notify_url, string ord_id, decimal amount, string body, string ip,
            out string errMsg, out string prepay_id, out string qrcode_url)
        {
            prepay_id = "";
            qrcode_url = "";
            // Ordinal comparison gives the ASCII key order the signature relies on. total_fee
            // converts yuan to fen, so an amount of 12.34 is sent as "1234".
            var pars = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", config.appid },
                { "mch_id", config.mcid },
                { "nonce_str", Guid.NewGuid().ToString("N") },
                { "body", body },
                { "out_trade_no", ord_id },
                { "total_fee", (amount * 100).ToString("0") },
                { "spbill_create_ip", ip },
                { "notify_url", notify_url },
                { "trade_type", "NATIVE" }
            };
            // sign is added only after Sign has run, so it never signs itself, and it takes its
            // sorted place in the XML.
            pars.Add("sign", Sign(pars));
            StringBuilder xml = new StringBuilder("<xml>");
            foreach (var p in pars)
            {
                xml.Append("<" + p.Key + "><![CDATA[" + p.Value + "]]></" + p.Key + ">");
            }
            xml.Append("</xml>");

            ReadXML rx = new ReadXML(RenritroRequest.Post(Appsetting.Wxpay_api + "/pay/unifiedorder", xml.ToString()));
            // return_code reports whether the call itself went through and result_code the
            // business outcome; each failure carries its own message field.
            if (rx.Read("return_code") != "SUCCESS")
            {
                errMsg = rx.Read("return_msg");
                return false;
            }
            if (rx.Read("result_code") != "SUCCESS")
            {
                errMsg = rx.Read("err_code_des");
                return false;
            }
            errMsg = "";
            prepay_id = rx.Read("prepay_id");
            qrcode_url = rx.Read("code_url");
            return true;
        }
    }
}
