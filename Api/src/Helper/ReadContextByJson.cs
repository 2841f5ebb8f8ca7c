/*
 * Wraps a parsed JSON object and hands out its fields as text. Read returns strings unquoted and
 * other values as compact JSON. ReadList wraps each object of an array field, including when the
 * array arrives as a JSON string. Input that is empty, invalid or not an object becomes an empty
 * object, so reads return empty results instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Api.Helper
{
    /// <summary>
    /// 读取JSON对象的字段；日期和数字保持原文
    /// </summary>
    public class ReadContextByJson
    {
        private readonly JObject obj;

        public ReadContextByJson(string json)
        {
            obj = Parse(json) as JObject ?? new JObject();
        }

        private ReadContextByJson(JObject _obj)
        {
            obj = _obj;
        }

        /// <summary>
        /// 字段的文本，字段不存在或为null时为空字符串；数组和对象返回其JSON
        /// </summary>
        public string Read(string key)
        {
            JToken token = obj[key];
            if (token == null || token.Type == JTokenType.Null) return "";
            if (token.Type == JTokenType.String) return token.ToString();
            // Numbers, booleans, arrays and objects come back as compact JSON, so true gives
            // 'true' and [1,2] gives '[1,2]'.
            return token.ToString(Formatting.None);
        }

        /// <summary>
        /// 数组字段的每个对象；字段也可以是数组的JSON文本
        /// </summary>
        public IEnumerable<ReadContextByJson> ReadList(string key)
        {
            JToken token = obj[key];
            if (token != null && token.Type == JTokenType.String) token = Parse(token.ToString());
            // Non-array values give an empty list, and array elements that aren't objects are
            // skipped.
            if (!(token is JArray array)) return new List<ReadContextByJson>();
            return array.OfType<JObject>().Select(x => new ReadContextByJson(x)).ToList();
        }

        private static JToken Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    // Dates stay strings and floats are read as decimal, so values keep their
                    // source text instead of being converted to DateTime or double.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Decimal;
                    return JToken.Load(reader);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
