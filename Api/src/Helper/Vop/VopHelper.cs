/*
 * Splits a phrase of quantity, unit word and item name, such as "3个苹果", into number text and name,
 * and turns number text into a digit string. The constructor stores the phrase and sets up the
 * unit words and numeral characters. GetNumberBlock works on that stored phrase and overwrites
 * both it and the unit list. GetNumber accepts any text, such as the num that GetNumberBlock
 * produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.Helper.Exceptions;

namespace Api.Helper.Vop
{
    public class VopHelper
    {
        //字符串转换为数字
        private string param;

        //单位标识符
        private List<string> unit;

        //中文的数字
        private List<string> ChineseNumber;

        /// <summary>
        /// 转换方法，应首先调用该方法
        /// </summary>
        /// <param name="_param">用于转换的字符串</param>
        /// <returns></returns>
        public VopHelper(string _param)
        {
            // The unit list is filtered only by containment, so its order does not matter. The
            // numeral list includes 两 so that GetNumber keeps it as a digit.
            param = _param;
            //初始化单位
            unit = new List<string>()
            {
                "板",
                "包",
                "袋",
                "朵",
                "份",
                "个",
                "根",
                "两",
                "斤",
                "公斤",
                "盒",
                "件",
                "瓶",
                "条",
                "组",
                "吨",
            };

            //初始化中文数字
            ChineseNumber = new List<string>()
            {
                "两",
                "一",
                "二",
                "三",
                "四",
                "五",
                "六",
                "七",
                "八",
                "九",
                "十",
                "百",
                "千",
                "万",
                "亿"
            };
        }

        /// <summary>
        /// Throws RenritroException when no unit word occurs in the phrase. With exactly one unit, num
        /// is the text before its first occurrence and name is the text after it.
        /// </summary>
        public void GetNumberBlock(out string num, out string name)
        {
            // Punctuation is removed before any index is taken, so every index below refers to the
            // cleaned text stored back into param.
            param = param.Replace(",", "").Replace("，", "").Replace("。", "");

            // "两" is both a unit and the numeral two, so a phrase opening with "两两" is two of the
            // unit 两 and the rest is the name.
            if (param.StartsWith("两两"))
            {
                num = "2";
                name = param.Substring(2, param.Length - 2);
                return;
            }

            //判断是否有单位
            unit = unit.Where(x => param.Contains(x)).ToList();
            if (unit.Count == 0)
            {
                throw new RenritroException(RestType.RestError, "语音格式有误，未找到匹配的单位");
            }

            //查找是否有多个匹配的单位
            if (unit.Count > 1)
            {
                //判断是否有公斤单位 优先于斤
                if (unit.Any(x => x == "公斤") && unit.Any(x => x == "斤"))
                {
                    //公斤的索引
                    num = param.Substring(0, param.IndexOf("公斤"));
                    name = param.Substring(param.IndexOf("公斤"), param.Length - param.IndexOf("公斤") - 1);
                }


                // Skipping the first and last character, and searching from index 1, keeps a
                // leading 两 (the numeral) from being taken as the unit. Example: "两斤苹果" matches 两
                // and 斤; only 斤 lies inside, at index 1, so num is "两" and name is "苹果".
                if (unit.Any(x => x == "两"))
                {
                    unit = unit.Where(x => param.Substring(1, param.Length - 2).Contains(x)).ToList();
                    var all = unit.Select(x => new IndexValue<int, string>(param.IndexOf(x, 1),
                        x)).OrderBy(x => x.index).ToList();

                    num = param.Substring(0, all[0].index);
                    name = param.Substring(all[0].index + all[0].value.Length);
                }
                else
                {
                    // The earliest unit in the text wins. Example: "2公斤肉" matches 斤 (index 2) and
                    // 公斤 (index 1), so 公斤 is chosen, num is "2" and name is "肉".
                    var all = unit.Select(x => new IndexValue<int, string>(param.IndexOf(x), x)).OrderBy(x => x.index).ToList();
                    num = param.Substring(0, param.IndexOf(all[0].value));
                    name = param.Substring(all[0].index + all[0].value.Length);
                }

                return;
            }

            var currentPosition = param.IndexOf(unit[0]);
            //分开获取数据
            num = param.Substring(0, currentPosition);
            name = param.Substring(currentPosition + 1, param.Length - currentPosition - 1);
        }
        
        
        /// <summary>
        /// 判断是否为整数
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool IsNumber(string text)
        {
            // Only whole numbers parse: "12" gives true, "1.5" gives false.
            return int.TryParse(text, out _);
        }

        /// <summary>
        /// 根据文字判断是否是中文数字
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string GetNumber(string text)
        {
            string num = "";
            //判断有数字没
            decimal returnNumber;


            // Numeral characters and characters that parse as digits are kept in order, and
            // everything else is dropped. Example: "3个" gives num "3".
            foreach (var digit in text)
            {
                if (ChineseNumber.Contains(digit.ToString()))
                {
                    num += digit.ToString();
                }
                if (decimal.TryParse(digit.ToString(), out _))
                {
                    num += digit.ToString();
                }
            }

            // Pure digit text is returned as parsed. Anything containing a Chinese numeral,
            // including a mix such as "3十", goes to ChineseToNum.
            if (decimal.TryParse(num, out returnNumber))
            {
                return returnNumber.ToString();
            }
            else
            {
                return ChineseToNum.ToNumber(num).ToString();
            }
        }
    }
}
