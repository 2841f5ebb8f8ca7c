using Api.Helper;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Sends a template message of the official account (JSON built by message_sale_demo) through
    /// the WeChat gateway: POST {wxsvr}/wx_msg?t=send_template with that JSON as the body, answered
    /// by JSON with errId ("0" when sent) and errMsg.
    /// </summary>
    public class MessageService
    {
        /// <summary>
        /// Returns the gateway's reply; a refused message is logged, not thrown.
        /// </summary>
        public string Create(string json)
        {
            string reply = RenritroRequest.Post(Appsetting.Wxsvr + "/wx_msg?t=send_template", json);
            ReadContextByJson r = new ReadContextByJson(reply);
            if (r.Read("errId") != "0")
            {
                LogHelper.WriteLog("MessageService->Create()", r.Read("errMsg"), json);
            }
            return reply;
        }
    }
}
