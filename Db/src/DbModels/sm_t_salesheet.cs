/*
 * Holds a sale sheet header: sheet number, branch, customer, operator, operation time and three
 * numeric fields, num1 to num3.
 */
using System;

namespace Db.DbModels
{
    /// <summary>
    /// 销售单主表
    /// </summary>
    public class sm_t_salesheet
    {
        public string sheet_no { get; set; }

        public string branch_no { get; set; }

        public string cust_no { get; set; }

        public string oper_id { get; set; }

        public DateTime oper_date { get; set; }

        public decimal num1 { get; set; }

        public decimal num2 { get; set; }

        public decimal num3 { get; set; }
    }
}
