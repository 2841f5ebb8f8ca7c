/*
 * Carries one co_t_menu_order_main row, with the class name as the table and property names as the
 * columns.
 */
using System;

namespace Db.DbModels
{
    public class co_t_menu_order_main
    {
        public string sheet_no { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 状态 N生效
        /// </summary>
        public string display_flag { get; set; }

        /// <summary>
        /// An unset date stays DateTime.MinValue, which Insert leaves out.
        /// </summary>
        public DateTime use_date1 { get; set; }

        public DateTime use_date2 { get; set; }

        public string oper_id { get; set; }

        public DateTime oper_date { get; set; }
    }
}
