using Api.Helper;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Sends template messages of the official account through wxsvr.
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
