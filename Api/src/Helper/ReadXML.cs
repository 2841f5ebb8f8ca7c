/*
 * Loads the direct children of an XML document's root into a list and serves them by local name,
 * one at a time through Read or all together through ReadPars; text that fails to parse, including
 * empty input, leaves the list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Api.Helper
{
    /// <summary>
    /// 读取微信通知的XML（根节点下的各个字段）
    /// </summary>
    public class ReadXML
    {
        private readonly List<XElement> items;

        public ReadXML(string xml)
        {
            try
            {
                items = XDocument.Parse(xml ?? "").Root.Elements().ToList();
            }
            catch (XmlException)
            {
                items = new List<XElement>();
            }
        }

        /// <summary>
        /// 字段的值，不存在时为空字符串
        /// </summary>
        public string Read(string name)
        {
            // The first element with that name wins, and namespaces are ignored.
            return items.FirstOrDefault(x => x.Name.LocalName == name)?.Value ?? "";
        }

        /// <summary>
        /// 全部字段，按字段名的ASCII顺序排列（用于签名）
        /// </summary>
        public SortedDictionary<string, string> ReadPars()
        {
            // Ordinal order compares character codes, so uppercase names sort before lowercase and
            // 'a_b' sorts before 'ab'; a repeated name keeps its last value.
            var pars = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (XElement item in items)
            {
                pars[item.Name.LocalName] = item.Value;
            }
            return pars;
        }
    }
}
