/*
 * Parses Chinese numerals, Arabic digits or a mix of both into a decimal in one left-to-right
 * pass. Digits build a pending number, 十, 百 and 千 fold it into the current section, 万 and 亿 scale
 * everything gathered so far, and the result is the sum of all the parts. IndexValue is a separate
 * pair of a position and a value.
 */
namespace Api.Helper.Vop
{
    /// <summary>
    /// 中文数字转数字，如 "两" 为 2，"十二" 为 12，"三百零五" 为 305，"1万2千" 为 12000
    /// </summary>
    public static class ChineseToNum
    {
        private const string Digits = "零一二三四五六七八九";

        public static decimal ToNumber(string text)
        {
            decimal total = 0;    //亿以上的部分
            decimal section = 0;  //万以下的当前小节
            decimal wan = 0;      //万到亿之间的部分
            decimal number = 0;   //当前的个位数
            foreach (char c in text ?? "")
            {
                // IndexOf gives -1 outside Digits, and the next two checks override it for 两 and
                // ASCII digits, so runs of Arabic digits build multi-digit values: "12万" gives
                // 120000.
                int digit = Digits.IndexOf(c);
                if (c == '两') digit = 2;
                if (c >= '0' && c <= '9') digit = c - '0';
                if (digit >= 0)
                {
                    number = number * 10 + digit;
                    continue;
                }
                switch (c)
                {
                    case '十':
                        // With no pending digit, 十 counts as one ten: "十二" adds 10 here, then 二
                        // leaves 2 pending, which makes 12.
                        section += (number == 0 ? 1 : number) * 10;
                        break;
                    case '百':
                        section += number * 100;
                        break;
                    case '千':
                        section += number * 1000;
                        break;
                    case '万':
                        wan = (wan + section + number) * 10000;
                        section = 0;
                        break;
                    case '亿':
                        total = (total + wan + section + number) * 100000000;
                        wan = 0;
                        section = 0;
                        break;
                    default:
                        // Unknown characters are skipped without clearing the pending number, so
                        // "3x5" reads as 35.
                        continue;
                }
                number = 0;
            }
            return total + wan + section + number;
        }
    }

    /// <summary>
    /// 位置与值
    /// </summary>
    public class IndexValue<T1, T2>
    {
        public T1 index { get; set; }
        public T2 value { get; set; }

        public IndexValue(T1 _index, T2 _value)
        {
            index = _index;
            value = _value;
        }
    }
}
