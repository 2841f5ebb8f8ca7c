using System;

namespace Db.DbModels
{
    /// <summary>
    /// id is skipped on insert because of AutoIncrement, so the database must generate it.
    /// </summary>
    public class co_t_temp_order
    {
        [Db.AutoIncrement]
        public int id { get; set; }
        /// <summary>
        /// 品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// ? 大仓编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal price { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal amount { get; set; }
        /// <summary>
        /// 批发基本单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 档口基本单位与批发单位的换算
        /// </summary>
        public decimal unit_factor { get; set; }
        /// <summary>
        /// 含量(KG/外箱)
        /// </summary>
        public decimal box_qnty { get; set; }
        /// <summary>
        /// 箱数（P/I）
        /// </summary>
        public decimal box_pi { get; set; }
        /// <summary>
        /// 毛重
        /// </summary>
        public decimal box_weight { get; set; }
        /// <summary>
        /// 操作员工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 生成日期
        /// </summary>
        public DateTime create_time { get; set; }
        /// <summary>
        /// 处理状态 
        /// -1 永久作废 
        /// 0 待订货 
        /// 1 生成订单 
        /// 2 订单已发货
        /// </summary>
        public int state { get; set; }
    }
}
