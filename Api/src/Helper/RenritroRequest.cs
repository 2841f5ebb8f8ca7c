/*
 * Sends a UTF-8 JSON body by POST and returns the whole response, read as UTF-8.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Api.Helper
{
    /// <summary>
    /// 调用外部接口
    /// </summary>
    public static class RenritroRequest
    {
        /// <summary>
        /// POST一个JSON正文，返回应答文本
        /// </summary>
        public static string Post(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            // The length is the byte count, which exceeds the character count for non-ASCII text;
            // one Chinese character, for example, takes three bytes.
            request.ContentLength = data.Length;
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
            }
            // Error statuses surface as a WebException from GetResponse rather than as returned
            // text.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
