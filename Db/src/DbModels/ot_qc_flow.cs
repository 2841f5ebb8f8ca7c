/*
 * Carries one ot_qc_flow row; Insert leaves out string properties that are null, and leaves out
 * oper_date while it is DateTime.MinValue.
 */
using System;

namespace Db.DbModels
{
    public class ot_qc_flow
    {
        public string trans_no { get; set; }

        public string item_no { get; set; }

        public string barcode { get; set; }

        public string item_name { get; set; }

        public string ex_reason { get; set; }

        public string img_url { get; set; }

        public string status { get; set; }

        public string oper_id { get; set; }

        public DateTime oper_date { get; set; }
    }
}
