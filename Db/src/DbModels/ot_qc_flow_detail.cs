/*
 * Carries one ot_qc_flow_detail row; Insert always writes the decimal properties, as 0 when unset,
 * while a null flow_id is left out.
 */
namespace Db.DbModels
{
    public class ot_qc_flow_detail
    {
        /// <summary>
        /// A string here, so DataRowToModel copies the column's text form whatever the column's
        /// type.
        /// </summary>
        public string flow_id { get; set; }

        public decimal cg_qty { get; set; }

        public string qc_unit { get; set; }

        public decimal qc_qty { get; set; }

        public decimal qc_rate { get; set; }

        public decimal error_qty { get; set; }

        public decimal error_rate { get; set; }

        public decimal sugar_rate { get; set; }

        public decimal pest_qty { get; set; }

        public decimal pest_rate { get; set; }

        public decimal mildew_qty { get; set; }

        public decimal mildew_rate { get; set; }

        public decimal press_qty { get; set; }

        public decimal press_rate { get; set; }

        public decimal bad_qty { get; set; }

        public decimal bad_rate { get; set; }
    }
}
