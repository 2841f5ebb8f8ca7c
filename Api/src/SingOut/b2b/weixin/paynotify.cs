/*
 * Handles a WeChat Pay result callback. The raw XML body is read, and a FAIL return_code is
 * ignored. Otherwise the signature is rebuilt and checked before PayNotifyService marks the order
 * paid or failed. The reply with return_code SUCCESS is written only after the status update.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Api.SingOut.b2b.weixin
{
    public class paynotify : BaseService
    {
        private readonly PayNotifyService bll;
        public paynotify()
        {
            bll = new PayNotifyService(GetDBContext());
        }

        string GetRequestText(HttpRequest request)
        {
            // Reads the whole request body in 1024-byte chunks, decoding each chunk as UTF-8. The
            // stream is closed afterwards, so the body can be read only once per request.
            var stream = request.InputStream;
            int bytes = 0;
            byte[] buffer = new byte[1024];
            StringBuilder builder = new StringBuilder();
            while ((bytes = stream.Read(buffer, 0, 1024)) > 0)
            {
                builder.Append(Encoding.UTF8.GetString(buffer, 0, bytes));
            }
            stream.Flush();
            stream.Close();
            stream.Dispose();
            return builder.ToString();
        }

        /// <summary>
        /// 进行签名验证并更新订单状态
        /// </summary>
        public void check()
        {
            var xml = GetRequestText(_Context.Request);
            ReadXML x = new ReadXML(xml);

            // On a communication failure there is nothing to verify, so the handler returns
            // without touching any order or writing a reply.
            if (x.Read("return_code") == "FAIL")
            {
                //此处错误是通信标志失败，说明微信端并没有成功返回数据到本地
                return;
            }

            string ord_id = x.Read("out_trade_no");
            string transaction_id = x.Read("transaction_id");
            // The signing key is looked up per order, and a null result falls back to an empty
            // string.
            string key = bll.PayKey(ord_id) ?? "";
            SortedDictionary<string, string> check_sign = x.ReadPars();
            string check_sign_stream = "";

            // Builds key=value pairs joined by & in the dictionary's key order, skipping sign
            // itself. For example, {appid=a, sign=s, total_fee=1} gives "appid=a&total_fee=1".
            foreach (var d in check_sign)
            {
                if (d.Key == "sign")
                    continue;
                if (check_sign_stream == "")
                    check_sign_stream = check_sign_stream + d.Key + "=" + d.Value;
                else
                    check_sign_stream = check_sign_stream + "&" + d.Key + "=" + d.Value;
            }

            // The key is appended last and the whole string is hashed with MD5Helper. A hash that
            // differs from the received sign throws before any order is updated.
            check_sign_stream = check_sign_stream + "&key=" + key;
            check_sign_stream = MD5Helper.ToMD5(check_sign_stream);
            if (check_sign_stream != x.Read("sign"))
            {
                throw new RenritroException("签名验证失败");
            }

            // Only after the signature passes does result_code choose between Fail and Success,
            // both called with transaction_id and ord_id.
            if (x.Read("result_code") == "FAIL")
            {
                bll.Fail(transaction_id, ord_id);
            }
            else
            {
                bll.Success(transaction_id, ord_id);
            }

            Sing("return_code", "SUCCESS");
            Sing("return_msg", "OK");
        }
    }
}
