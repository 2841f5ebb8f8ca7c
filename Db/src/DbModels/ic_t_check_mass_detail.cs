/*
 * Carries one ic_t_check_mass_detail row, mostly decimal quantities and rates. Being value types,
 * these are never null, so Insert writes each of them, as 0 when unset, unless they are named in
 * skip_fields.
 */
using System;

namespace Db.DbModels
{
    public class ic_t_check_mass_detail
    {
        /// <summary>
        /// Has no AutoIncrement mark, so Insert includes it in the column list.
        /// </summary>
        public int flow_id { get; set; }

        public string sheet_no { get; set; }

        public string item_no { get; set; }

        /// <summary>
        /// In DataRowToModel, a NULL or empty cell leaves these decimals at 0, the same as a stored
        /// zero.
        /// </summary>
        public decimal cg_qty { get; set; }

        public string unit_no { get; set; }

        public decimal check_qty { get; set; }

        public decimal check_rate { get; set; }

        public decimal unqualified_qty { get; set; }

        public decimal unqualified_rate { get; set; }

        public decimal content1_rate { get; set; }

        public decimal content2_rate { get; set; }

        public decimal content3_rate { get; set; }

        public decimal query1_qty { get; set; }

        public decimal query1_rate { get; set; }

        public decimal query2_qty { get; set; }

        public decimal query2_rate { get; set; }

        public decimal query3_qty { get; set; }

        public decimal query3_rate { get; set; }

        public decimal query4_qty { get; set; }

        public decimal query4_rate { get; set; }

        public string img_url1 { get; set; }

        public string img_url2 { get; set; }

        public string img_url3 { get; set; }

        /// <summary>
        /// If left at DateTime.MinValue, Insert omits this column.
        /// </summary>
        public DateTime create_time { get; set; }

        public string oper_id { get; set; }
    }
}
