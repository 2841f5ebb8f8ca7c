/*
 * Handles a payment result notification. It reads the raw request body as UTF-8 XML, rebuilds its
 * signature with the order's pay key and compares it, then marks the order as paid or failed
 * through PayNotifyService. When the check passes, it answers with return_code SUCCESS and
 * return_msg OK.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Api.SingOut.b2b.mina
{
    /// <summary>
    /// 支付成功后由后台发送通知
    /// </summary>
    public class paynotify : BaseService
    {
        private readonly PayNotifyService bll;
        public paynotify()
        {
            this.bll = new PayNotifyService(this.GetDBContext());
        }
        private String GetRequestText(HttpRequest request)
        {
            // Reads the body in 1024-byte chunks until Read returns 0, decodes each chunk as UTF-8
            // and appends it, then closes the stream.
            Stream stream = request.InputStream;
            int req_count = 0;
            byte[] req_data = new byte[1024];
            StringBuilder req_buf = new StringBuilder();
            while ((req_count = stream.Read(req_data, 0, 1024)) > 0)
            {
                req_buf.Append(Encoding.UTF8.GetString(req_data, 0, req_count));
            }
            stream.Flush();
            stream.Close();
            stream.Dispose();
            return req_buf.ToString();
        }
        public void check()
        {
            String rt = this.GetRequestText(this._Context.Request);  //拿到通知中所有的内容
            ReadXML rx = new ReadXML(rt);
            String return_code = rx.Read("return_code");
            if (return_code == "FAIL")
            {
            }
            else
            {
                String ord_id = rx.Read("out_trade_no");//商家内部订单号
                String transaction_id = rx.Read("transaction_id");//微信订单号
                // The key used for the signature is looked up by the merchant order id, and a null
                // key becomes an empty string.
                String PayKey = this.bll.PayKey(ord_id) ?? "";

                SortedDictionary<String, String> kv = rx.ReadPars();
                // Rebuilds the signed string from every parameter except sign, in the
                // SortedDictionary's key order, joined as key=value with &. It then appends &key=
                // and the pay key before the MD5 step. For parameters b=2, a=1, sign=X and key K,
                // the string is a=1&b=2&key=K.
                String s = "";
                foreach (KeyValuePair<String, String> item in kv)
                {
                    if (item.Key == "sign")
                        continue;
                    else if (s == "")
                    {
                        s += item.Key + "=" + item.Value;
                    }
                    else
                    {
                        s += "&" + item.Key + "=" + item.Value;
                    }
                }
                s += "&key=" + PayKey;
                s = MD5Helper.ToMD5(s);
                // A mismatch throws before Fail or Success is called, so the order state stays
                // unchanged.
                if (s != rx.Read("sign"))
                {
                    throw new RenritroException("签名验证失败");
                }
                if (rx.Read("result_code") == "FAIL")
                {
                    this.bll.Fail(transaction_id, ord_id);
                }
                else
                {
                    this.bll.Success(transaction_id, ord_id);
                }
                this.Sing("return_code", "SUCCESS");
                this.Sing("return_msg", "OK");
            }
        }
    }
}
