/*
 * Converts loosely typed values, such as DataRow cells, by parsing their text form with the
 * current culture. A failed parse returns a fixed fallback instead of throwing. Every method
 * except ToString calls obj.ToString() first, so a null argument throws NullReferenceException.
 */
using System;
using System.Data.SqlClient;

namespace Db
{
    public class Conv
    {
        public static string ToString(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            return obj.ToString();
        }

        /// <summary>
        /// Returns DateTime.MinValue when the text doesn't parse, and DBContext.Insert treats that
        /// value as unset and skips the property.
        /// </summary>
        public static DateTime ToDateTime(object obj)
        {
            DateTime d;
            if (DateTime.TryParse(obj.ToString(), out d))
                return d;

            return DateTime.MinValue;
        }

        public static decimal ToDecimal(object obj)
        {
            decimal d;
            if (Decimal.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        public static float ToFloat(object obj)
        {
            float d;
            if (float.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        public static double ToDouble(object obj)
        {
            double d;
            if (double.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        /// <summary>
        /// Text outside the type's range, such as "40000" for a short, fails TryParse and gives 0
        /// rather than overflowing.
        /// </summary>
        public static short ToShort(object obj)
        {
            short d;
            if (short.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        public static int ToInt(object obj)
        {
            int d;
            if (int.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        public static long ToLong(object obj)
        {
            long d;
            if (long.TryParse(obj.ToString(), out d))
                return d;

            return 0;
        }

        public static char ToChar(object obj)
        {
            char d;
            // char.TryParse succeeds only for text of exactly one character, so "AB" or an empty
            // string yields a space.
            if (char.TryParse(obj.ToString(), out d))
                return d;

            return ' ';
        }
    }
}
