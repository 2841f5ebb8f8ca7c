/*
 * Stores and pages feedback entries in the advice table, filtered by one open id. Add stamps each
 * entry with the open id, merchant id, current time and an id from createOrdId, then inserts it.
 * GetList counts the caller's entries and returns one page of them ordered by av_id.
 */
using Db;
using Db.DbModels;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.b2b
{
    public class AdviceService
    {
        private readonly DBContext Db;
        public AdviceService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Builds a 16-digit id from a two-digit year, a three-digit day of the year, a five-digit
        /// minute of the day and six random digits. For example, day 36, minute 570 and random 42
        /// give YY + "036" + "00570" + "000042".
        /// </summary>
        private string createOrdId()
        {
            string year = DateTime.Now.Year.ToString().Substring(2);
            string dayofyear = DateTime.Now.DayOfYear.ToString().PadLeft(3, '0');
            string minute = Math.Floor((DateTime.Now.TimeOfDay.TotalMinutes)).ToString().PadLeft(5, '0');
            Random ran = new Random();
            // Next(1, 999999) returns a value from 1 to 999998, which is then padded to six
            // digits.
            string random = ran.Next(1, 999999).ToString().PadLeft(6, '0');
            string orderId = year + dayofyear + minute + random;
            return orderId;
        }

        public DataTable GetList(int pageIndex, int pageSize, out int total, string wx_open_id)
        {
            var sql = "select av_id from advice where openid = @openid ";
            // The total is the count of all matching rows, independent of the page requested.
            total = Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@openid", wx_open_id ?? "") }).Rows.Count;

            // pageIndex starts at 1. Page 3 with size 10 gives skip = 20, so the query excludes
            // the first 20 av_id values of the same open id and takes the next 10.
            int skip = pageSize * (pageIndex - 1);
            var lstSql = $@"select top {pageSize} * from advice 
            where openid = @openid and av_id not in (select top {skip} av_id from advice where openid = @openid order by av_id) order by av_id";
            var lstDt = Db.ExecuteToTable(lstSql, new IDbDataParameter[] { new SqlParameter("@openid", wx_open_id ?? "") });

            return lstDt;
        }

        public void Add(advice advice, string wx_open_id, int MerId)
        {
            advice.openid = wx_open_id;
            advice.av_id = createOrdId();
            advice.ask_date = DateTime.Now;
            advice.mc_id = MerId;
            Db.Insert(advice);
        }
    }
}
