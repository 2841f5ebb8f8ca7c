/*
 * Defines data shapes for order entry, basket counting, pre-orders, purchase confirmation, item
 * traceability and per-supplier flow records. The classes hold only properties and no logic. When
 * JsonConvert fills them, as Check.CheckParameters does for class parameters, each JSON key must
 * match a property name, and absent keys leave defaults: null for strings and lists, 0 for
 * numbers, DateTime.MinValue for non-nullable dates.
 */
using System;
using System.Collections.Generic;

namespace Api.Model.wingman
{
    //开单主子实体
    public class AddOrderModel
    {
        public string cust_no { get; set; }
        public string oper_id { get; set; }
        //支付方式
        public string pay_way { get; set; }
        /// <summary>
        /// discount is a plain decimal; nothing here limits its range or relates it to
        /// total_amount.
        /// </summary>
        public decimal discount { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string trans_no { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal total_amount { get; set; }

        /// <summary>
        /// 收款金额
        /// </summary>
        public decimal inout_amount { get; set; }


        /// <summary>
        /// 商品清单
        /// </summary>
        public List<AddOrderItem> itemlist { get; set; }

    }

    /// <summary>
    ///进场计数
    /// </summary>
    public class Basket
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_id { get; set; }

        /// <summary>
        /// 交易流水
        /// </summary>
        public string trans_no { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 显示车号
        /// </summary>
        public string show_num { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string car_number { get; set; }

        /// <summary>
        /// 司机编号
        /// </summary>
        public string driver_no { get; set; }

        /// <summary>
        /// 计数交接号
        /// </summary>
        public string jh { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int basket_count { get; set; }

        /// <summary>
        /// 是否上传到批发市场
        /// </summary>
        public string is_upload { get; set; }

        /// <summary>
        /// 框计数类型
        /// </summary>
        public int basket_type { get; set; }
    }


    /// <summary>
    /// 传入参数
    /// </summary>
    public class CreatePreOrderModel
    {
        public string item_name { get; set; }
        public string item_no { get; set; }
        /// <summary>
        /// real_qty and ret_qty are separate decimals, and both default to 0 when the input omits
        /// them.
        /// </summary>
        public decimal real_qty { get; set; }
        public decimal ret_qty { get; set; }
        public string unit_no { get; set; }
       
    }
    /// <summary>
    /// 采购确认单
    /// </summary>
    public class CgOrderDetailMod
    {
        /// <summary>
        /// The header is typed, while body is a DataTable whose columns are whatever the producer
        /// fills in, so callers must know the column names.
        /// </summary>
        public GetCgOrderMainMod hand { get; set; }
        public System.Data.DataTable body { get; set; }
    }
    /// <summary>
    /// /采购确认实体
    /// </summary>
    public class GetCgOrderMainMod
    {
        /// <summary>
        /// 采购单号
        /// </summary>
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// oper_date is not nullable, so a missing value becomes DateTime.MinValue instead of null.
        /// </summary>
        public DateTime oper_date { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string show_num { get; set; }
        public string ask_no { get; set; }
        public string approve_flag { get; set; }
        public string work_man { get; set; }

    }


    /// <summary>
    /// Fields are grouped by the prefixes Cg_, Rk_, Pz_, Fx_ and Car_. The Cg_, Rk_ and Pz_ groups
    /// each carry a sheet number, a person and a date.
    /// </summary>
    public class GetFlowMod
    {
        public string supcust_no { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public decimal sale_price { get; set; }
        public string Cg_Sheet_no { get; set; }
        public string Cg_man { get; set; }
        /// <summary>
        /// Cg_date, Rk_date and Pz_date are nullable, so a group with no matching record can stay
        /// null, unlike sale_price, which defaults to 0.
        /// </summary>
        public DateTime? Cg_date { get; set; }
        public string Cg_sup_name { get; set; }
        public string Cg_sup_man { get; set; }

        public string Rk_Sheet_no { get; set; }
        public string Rk_man { get; set; }
        public DateTime? Rk_date { get; set; }
        public string Rk_sup_name { get; set; }
        public string Rk_sup_man { get; set; }

        public string Pz_sheet_no { get; set; }
        public string Pz_man { get; set; }
        public DateTime? Pz_date { get; set; }
        public string Pz_XK { get; set; }
        public string Pz_YY { get; set; }
        public string Pz_HG { get; set; }
        /// <summary>
        /// The Pz_HG dates are nullable, so a missing produce or valid date is null, not
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? Pz_HG_produce_date { get; set; }
        public DateTime? Pz_HG_valid_date { get; set; }
        public string factory_url1 { get; set; }
        public string factory_url2 { get; set; }
        public string factory_url3 { get; set; }

        public string Fx_sheet_no { get; set; }
        public string Fx_sup_name { get; set; }
        public string Fx_man { get; set; }
        public string Fx_address { get; set; }


        public string Car_no { get; set; }
        public string Car_type { get; set; }
        public string Car_name { get; set; }
        public string Car_phone { get; set; }

    }
}
