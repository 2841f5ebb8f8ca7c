/*
 * Extension helpers for DataTable access and lenient conversions. Row reads return an empty string
 * when a table or value is absent. Take and GetPage copy a slice of rows into a table with the
 * same columns. The To* conversions fall back to 0 or DateTime.MinValue on text they can't parse,
 * and ToDataTable builds a table from a typed list.
 */
using PrivoTro.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Api.Helper
{
    /// <summary>
    /// 取值与转换的扩展方法
    /// </summary>
    public static class ValueHelper
    {
        /// <summary>
        /// 第一行某列的文本，没有行或值为DBNull时为空字符串
        /// </summary>
        public static string FirstOrDefault(this DataTable dt, string col)
        {
            // A null or empty table gives an empty string, and so does a DBNull or null cell.
            if (!dt.Any()) return "";
            object value = dt.Rows[0][col];
            return value == DBNull.Value ? "" : value?.ToString() ?? "";
        }

        /// <summary>
        /// 第一行中依次取各列，返回第一个非空的值
        /// </summary>
        public static string FirstOrDefaults(this DataTable dt, string[] cols)
        {
            foreach (string col in cols)
            {
                string value = dt.FirstOrDefault(col);
                // Whitespace-only values are skipped like empty ones, so cols {"mobile","tel"}
                // returns tel when mobile is blank.
                if (!string.IsNullOrWhiteSpace(value)) return value;
            }
            return "";
        }

        /// <summary>
        /// 是否有数据
        /// </summary>
        public static bool Any(this DataTable dt)
        {
            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// 前count行
        /// </summary>
        public static DataTable Take(this DataTable dt, int count)
        {
            // Clone copies only the columns and ImportRow copies each row with its values, so the
            // source table is left unchanged.
            DataTable res = dt.Clone();
            for (int i = 0; i < count && i < dt.Rows.Count; i++)
            {
                res.ImportRow(dt.Rows[i]);
            }
            return res;
        }

        /// <summary>
        /// 分页，page从1开始
        /// </summary>
        public static GetPageRusult GetPage(DataTable dt, int page, int size)
        {
            DataTable res = dt.Clone();
            // Page 2 of size 10 covers rows 10 to 19, and a page past the end gives an empty
            // table. Page 0 or less gives no rows because the range ends at or before row 0. Count
            // is the total number of rows, not the number on this page.
            int start = (page - 1) * size;
            for (int i = Math.Max(start, 0); i < start + size && i < dt.Rows.Count; i++)
            {
                res.ImportRow(dt.Rows[i]);
            }
            return new GetPageRusult
            {
                Dt = res,
                Count = dt.Rows.Count,
                Page = page,
                Size = size
            };
        }

        /// <summary>
        /// 转日期，无法转换时为DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(object obj)
        {
            // TryParse uses the current culture and leaves default(DateTime), which is
            // DateTime.MinValue, on failure.
            DateTime.TryParse(obj?.ToString(), out DateTime d);
            return d;
        }

        /// <summary>
        /// 当天开始：yyyy-MM-dd
        /// </summary>
        public static string ToMinTime(this DateTime date)
        {
            // Paired with ToMaxTime, this gives inclusive text bounds for one day; times within
            // the last second after 23:59:59 fall outside the upper bound.
            return date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 当天结束：yyyy-MM-dd 23:59:59
        /// </summary>
        public static string ToMaxTime(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd") + " 23:59:59";
        }

        /// <summary>
        /// 转整数，无法转换时为0
        /// </summary>
        public static int ToInt(this object obj)
        {
            // Decimal text such as '3.5' fails int parsing and gives 0, as does null.
            int.TryParse(obj?.ToString(), out int d);
            return d;
        }

        /// <summary>
        /// 转decimal，无法转换时为0
        /// </summary>
        public static decimal ToDecimal(this object obj)
        {
            // Parses with the current culture; null or unparseable text gives 0.
            decimal.TryParse(obj?.ToString(), out decimal d);
            return d;
        }

        /// <summary>
        /// 列表转DataTable，每个公共属性一列
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> list)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            var pros = typeof(T).GetProperties();
            foreach (var p in pros)
            {
                // DataColumn can't take Nullable<T>, so int? becomes an int column and null values
                // are stored as DBNull below.
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            }
            foreach (T item in list)
            {
                // Values are added in GetProperties order, which matches the columns created
                // above.
                dt.Rows.Add(pros.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
            }
            return dt;
        }

        /// <summary>
        /// 去掉消息中的控制字符（换行、制表等）
        /// </summary>
        public static string CleatUnOrdinaryChar(string str)
        {
            // Control characters are removed even inside the text, so 'a\nb' becomes 'ab'; a null
            // input gives an empty string.
            return new string((str ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
        }
    }
}
