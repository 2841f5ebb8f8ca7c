/*
 * Plain data carrier linking a sheet_no and cust_no to an operator, a time and a remark.
 */
using System;


namespace Db.DbModels
{
    //收款历史记录表
    public class sm_t_salesheet_receive
    {
        public int flow_id { get; set; }
        public string sheet_no { get; set; }
        public string cust_no { get; set; }
        public string oper_id { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime oper_date { get; set; }
        public string remark { get; set; }
    }
}
