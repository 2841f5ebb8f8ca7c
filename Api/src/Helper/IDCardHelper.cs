/*
 * Validates mainland identity-card numbers. Both lengths require one of the listed two-digit
 * region prefixes and a real calendar date. The 18-digit form also requires a birth date between
 * 1900 and today and a matching final check character.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Api.Helper
{
    /// <summary>
    /// 身份证号校验（GB 11643）：地区码、出生日期，18位另校验末位校验码
    /// </summary>
    public static class IDCardHelper
    {
        //省级行政区代码
        private static readonly string[] Provinces =
        {
            "11", "12", "13", "14", "15", "21", "22", "23", "31", "32", "33", "34", "35", "36", "37",
            "41", "42", "43", "44", "45", "46", "50", "51", "52", "53", "54", "61", "62", "63", "64", "65",
            "71", "81", "82", "91"
        };

        /// <summary>
        /// 18位身份证号
        /// </summary>
        public static bool CheckIDCard18(string id)
        {
            if (id == null || id.Length != 18) return false;
            // The first 17 characters must be digits; the last may be a digit or X, and it is
            // checked below.
            if (!id.Take(17).All(char.IsDigit)) return false;
            if (!Provinces.Contains(id.Substring(0, 2))) return false;
            // Characters 7 to 14 hold the birth date as yyyyMMdd; an impossible date such as 0230
            // fails the exact parse.
            if (!DateTime.TryParseExact(id.Substring(6, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birth)
                || birth > DateTime.Today || birth.Year < 1900)
                return false;

            int[] weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                sum += (id[i] - '0') * weights[i];
            }
            // The weighted sum mod 11 indexes the check string, so a sum of 189 gives 189 % 11 = 2
            // and therefore 'X'; a lowercase x also passes through ToUpper.
            char check = "10X98765432"[sum % 11];
            return char.ToUpper(id[17]) == check;
        }

        /// <summary>
        /// 15位身份证号（出生年为19yy）
        /// </summary>
        public static bool CheckIDCard15(string id)
        {
            if (id == null || id.Length != 15) return false;
            if (!id.All(char.IsDigit)) return false;
            if (!Provinces.Contains(id.Substring(0, 2))) return false;
            // Characters 7 to 12 are a yyMMdd date read with a 19 prefix; no check character and
            // no date range apply here.
            return DateTime.TryParseExact("19" + id.Substring(6, 6), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }
    }
}
