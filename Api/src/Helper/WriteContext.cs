/*
 * Collects the key/value pairs of one reply and serializes them with Json.NET as a single JSON
 * object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Api.Helper
{
    /// <summary>
    /// 响应内容：一个JSON对象，键按首次写入的顺序输出
    /// </summary>
    public class WriteContext
    {
        private readonly Dictionary<string, object> pairs = new Dictionary<string, object>();

        /// <summary>
        /// Shared by every instance. Dates are written as "yyyy-MM-dd HH:mm:ss", and a property
        /// that loops back to an object already being written is skipped instead of raising an
        /// error.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// 写入键值，同名的键再次写入时替换原值
        /// </summary>
        public void Append(string key, object value)
        {
            pairs[key] = value;
        }

        /// <summary>
        /// DataTable输出为行对象数组，列表和模型按其属性输出
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(pairs, settings);
        }
    }
}
