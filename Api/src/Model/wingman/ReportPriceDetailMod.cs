using Db.DbModels;

namespace Api.Model.wingman
{
    /// <summary>
    /// app端报价详细信息
    /// </summary>
    public class ReportPriceDetailMod:sa_t_report_price
    {
        /// <summary>
        /// 客户名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 当前报价
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 底价
        /// </summary>
        public decimal base_price { get; set; }

        /// <summary>
        /// 计价单位 
        /// </summary>
        public string unit_no { get; set; }
    }
}
