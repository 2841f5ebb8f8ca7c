/*
 * Builds a SQL condition that limits a column to a calendar period relative to today.
 */
using System;

namespace Api.Helper
{
    /// <summary>
    /// 报表的SQL筛选条件
    /// </summary>
    public class SqlFilterHelper
    {
        /// <summary>
        /// 日期条件：column 在所选时段内（周从周一开始），如 (a.oper_date >= '2026-12-14' and a.oper_date < '2026-12-15')
        /// </summary>
        public string DateFilter(DateFilter f, string column)
        {
            DateTime today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so adding 6 and taking mod 7 gives the days since
            // Monday: Wednesday (3) gives 2 and Sunday (0) gives 6.
            DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime month = new DateTime(today.Year, today.Month, 1);
            DateTime year = new DateTime(today.Year, 1, 1);
            DateTime begin, end;
            switch (f)
            {
                case Helper.DateFilter.yesterday: begin = today.AddDays(-1); end = today; break;
                case Helper.DateFilter.today: begin = today; end = today.AddDays(1); break;
                case Helper.DateFilter.lastweek: begin = monday.AddDays(-7); end = monday; break;
                case Helper.DateFilter.thisweek: begin = monday; end = monday.AddDays(7); break;
                case Helper.DateFilter.lastmonth: begin = month.AddMonths(-1); end = month; break;
                case Helper.DateFilter.thismonth: begin = month; end = month.AddMonths(1); break;
                case Helper.DateFilter.lastyear: begin = year.AddYears(-1); end = year; break;
                // Any value not listed above selects the current year.
                default: begin = year; end = year.AddYears(1); break;
            }
            // The end date is exclusive, so rows at any time on the last day of the period still
            // match; the column text is inserted as given.
            return $"({column} >= '{begin:yyyy-MM-dd}' and {column} < '{end:yyyy-MM-dd}')";
        }
    }
}
