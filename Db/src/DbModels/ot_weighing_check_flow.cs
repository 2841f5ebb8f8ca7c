/*
 * Holds one check row for an item: the needed quantity, the quantity and the checked quantity as
 * decimals, plus links to a request sheet and a task flow. It is a property bag with no logic.
 */
namespace Db.DbModels
{
    //拆零复核历史
    public class ot_weighing_check_flow
    {
        public string flow_id { get; set; }
        public string rec_code { get; set; }
        public string item_clsno { get; set; }
        public string status { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }
        public decimal need_qty { get; set; }
        public decimal qty { get; set; }
        public string req_sheet_no { get; set; }
        public string task_flow_id { get; set; }
        public string oper_id { get; set; }

        public decimal check_qty { get; set; }
        public string rec_name { get; set; }
        public string order_num { get; set; }
        public string jh { get; set; }
        public string barcode { get; set; }

        public string unit_no { get; set; }

        public string bc_no { get; set; }


        /// <summary>
        /// oper_date is kept as text, unlike the DateTime fields elsewhere, so any date format or
        /// parsing is up to the code that fills or reads it.
        /// </summary>
        public string oper_date { get; set; }


    }
}
