using Newtonsoft.Json;

namespace Api.Helper
{
    /// <summary>
    /// 短信发送，经 sms_api 设置的短信接口
    /// </summary>
    public class SmsService
    {
        /// <summary>
        /// 发送验证码短信，minutes 为有效分钟数
        /// </summary>
        public void Send_Ver_Code_Msg(string mobile, string code, int minutes)
        {
            string body = JsonConvert.SerializeObject(new { mobile, code, minutes });
            RenritroRequest.Post(Appsetting.Sms_api, body);
        }
    }
}
