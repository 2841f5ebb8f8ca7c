/*
 * Carries one bi_t_formula_main row; DBContext uses the class name as the table and each property
 * name as a column.
 */
using System;

namespace Db.DbModels
{
    public class bi_t_formula_main
    {
        public string formula_no { get; set; }

        public string formula_name { get; set; }

        public decimal price { get; set; }

        public string display_flag { get; set; }

        public string formula_type { get; set; }

        public string oper_id { get; set; }

        /// <summary>
        /// If left at DateTime.MinValue, Insert skips this column and Update writes 2000-01-01.
        /// </summary>
        public DateTime oper_date { get; set; }

        /// <summary>
        /// 配方公式
        /// </summary>
        public string formula_pro { get; set; }

        public string parent_formula_no { get; set; }

        public string is_private { get; set; }
        public string supcust_no { get; set; }
    }
}
