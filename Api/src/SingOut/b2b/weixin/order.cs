/*
 * Exposes the weixin order endpoints. These cover creating orders (plain, from a menu list, by
 * WeChat Pay, or by a scan-to-pay QR code), refunds, menu purchase-order edits, cancellation, and
 * the order, delivery-sheet and return-sheet queries. Every handler passes straight through to the
 * one OrderService built in the constructor. Each handler adds the caller's identity from
 * SessionHelper (oper_id, wx_open_id, MerId, supcust_no) to the request arguments. The four
 * creation paths first call CheckLoginTime.check_login and reject the call with the configured
 * shop hours when it fails. Results leave through Sing, either as scalars or as DataTables under
 * "datas" and "lines".
 */
using Api.BLL.b2b;
using Api.Helper;
using Db;
using System;
using System.Collections.Generic;
using System.Web;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Db.DbModels;
using System.Data.SqlClient;
using System.Data;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 订单管理
    /// </summary>
    [MustLogin]
    public class order : BaseService
    {
        /// <summary>
        /// All handlers share this service, which is built once per instance over the context from
        /// GetDBContext.
        /// </summary>
        private readonly OrderService bll;

        /// <summary>
        /// 构造
        /// </summary>
        public order()
        {
            bll = new OrderService(GetDBContext());
        }

        public void create([NotNull]string goods_ids, [NotNull] int ads_id, [NotNull]string pay_type, [NotNull]string distribution_type, [NotNull]string cus_no, [NotNull] string salesman_id, string reach_time, string cus_remark)
        {
            // When check_login returns false, nothing is created and the error shows
            // Appsetting.Start_shop_time and End_shop_time. The same gate guards create_by_menu,
            // create_by_wxpay and pre_create_wxpay, but not refund_order or upd_order.
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }

            string ord_id;
            // Both the request's cus_no and the session's supcust_no are passed, along with the
            // literal "WX". The service returns the new order number through ord_id, which is the
            // only value sent back.
            bll.Create(goods_ids, ads_id, pay_type, distribution_type, out ord_id, reach_time, cus_remark, cus_no, salesman_id, SessionHelper.oper_id, SessionHelper.wx_open_id, SessionHelper.MerId, SessionHelper.supcust_no,"WX");

            Sing("ord_id", ord_id);

        }

        /// <summary>
        /// 创建退货单
        /// </summary>
        /// <param name="origin_sheet_no">原出库单号</param>
        /// <param name="cus_remark">客户备注说明</param>
        /// <param name="img_urls">退货图片,可以多个,使用逗号隔开</param>
        public void refund_order([NotNull]string origin_sheet_no, string cus_remark, string img_urls, [NotNull]List<tr_order_item> items)
        {
            // Both checks run before any service call, so a blank sheet number or a null or empty
            // item list fails without reaching the database. Nothing is written to the response on
            // success.
            if (string.IsNullOrWhiteSpace(origin_sheet_no))
            {
                throw new RenritroException(RestType.RestError, "缺少出库单号参数！");
            }

            if (items == null || items.Count == 0)
            {
                throw new RenritroException(RestType.RestError, "没有退货明细，必须要有退货明细才能退货！");
            }

            bll.refund_order(origin_sheet_no,SessionHelper.supcust_no, cus_remark, img_urls, items, SessionHelper.oper_id, SessionHelper.wx_open_id, SessionHelper.MerId);
        }

        /// <summary>
        /// 以前端清单进行配送下单
        /// </summary>
        public void create_by_menu(string sheet_nos, int ads_id, string pay_type, string cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            // sheet_nos is passed on unchanged, and no order number is returned to the caller.
            bll.CreateByMenu(sheet_nos, ads_id, pay_type, cus_remark, SessionHelper.oper_id, SessionHelper.wx_open_id, SessionHelper.MerId);
        }

        /// <summary>
        /// 保存/确认采购单
        /// </summary>
        [NotNull]
        public void upd_order(string ord_id, string supcust_no, DateTime use_date1, string sname, string mobile, string json)
        {
            ReadContextByJson rj = new ReadContextByJson(json);
            List<tr_order_item> lines = new List<tr_order_item>();
            // When "datas" reads as an empty string, lines stays empty and UpdateByMenu is still
            // called. The header fields are then saved with no item lines.
            if (rj.Read("datas") != "")
            {
                foreach (ReadContextByJson rj_line in rj.ReadList("datas"))
                {
                    // Every line takes ord_id from the method argument rather than the JSON, so
                    // all items attach to the order being saved. qty and price are converted with
                    // ToDecimal.
                    tr_order_item line = new tr_order_item()
                    {
                        ord_id = ord_id,
                        goods_id = rj_line.Read("goods_id"),
                        qty = rj_line.Read("qty").ToDecimal(),
                        price = rj_line.Read("price").ToDecimal(),
                        remark = rj_line.Read("remark")
                    };
                    lines.Add(line);
                }
            }
            bll.UpdateByMenu(ord_id, supcust_no, use_date1, sname, mobile, lines,SessionHelper.oper_id);
        }

        /// <summary>
        /// 根据订单编号删除订单
        /// </summary>
        [NotNull]
        public void del_order(string ord_id)
        {
            bll.DelOrder(ord_id);
        }

        /// <summary>
        /// 查询采购单
        /// </summary>
        [NotNull]
        public void get_cg_order_list(string date1, string date2)
        {
            // The date bounds go to the service as raw strings, and the list is limited to the
            // session's oper_id.
            Sing("datas", bll.GetMenuOrderList(date1, date2, SessionHelper.oper_id));
        }


        /// <summary>
        /// 通过微信支付创建订单
        /// </summary>
        public void create_by_wxpay([NotNull] string open_id, [NotNull] string goods_ids, [NotNull] int ads_id, [NotNull]string distribution_type, [NotNull]string cus_no, [NotNull] string salesman_id, string reach_time, string cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            string task_no, ord_id;
            // The request's open_id is passed alongside the session's wx_open_id. The service
            // fills both task_no and ord_id, and both are returned.
            bll.CreateWXPay(open_id, out task_no, out ord_id, goods_ids, ads_id, distribution_type, reach_time, cus_remark, cus_no, salesman_id, SessionHelper.oper_id, SessionHelper.wx_open_id, SessionHelper.MerId, SessionHelper.supcust_no,"WX");

            Sing("task_no", task_no);
            Sing("ord_id", ord_id);

        }

        /// <summary>
        /// 获取微信扫码支付二维码(创建订单)
        /// </summary>
        public void pre_create_wxpay([NotNull] string goods_ids, [NotNull] int ads_id, [NotNull]string distribution_type, [NotNull]string cus_no
            , [NotNull] string salesman_id, string reach_time, string cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            string prepay_id, code_url, ord_id;
            decimal amt;
            // One call creates the order and the QR payment, and returns prepay_id, the code_url,
            // the order number and the amount.
            bll.CreateWXQRCodePay(goods_ids, ads_id, distribution_type, reach_time, cus_remark, cus_no, salesman_id, out prepay_id, out code_url, out ord_id, out amt, SessionHelper.oper_id, SessionHelper.wx_open_id, SessionHelper.MerId, SessionHelper.supcust_no,"WX");

            Sing("prepay_id", prepay_id);
            // The service's code_url goes out under the key qrcode_url.
            Sing("qrcode_url", code_url);
            Sing("ord_id", ord_id);
            // F2 fixes two decimals, so an amt of 12.5 is sent as "12.50".
            Sing("amt", amt.ToString("F2"));
        }

        /// <summary>
        /// 查询订单配送状态
        /// </summary>
        [NotNull]
        public void get_build_status(string ord_id)
        {
            Sing("build_status", bll.GetOrderBuildStatus(ord_id));
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        [NotNull]
        public void cancel_order(string ord_id)
        {
            bll.CancelOrder(ord_id, SessionHelper.oper_id);
        }


        /// <summary>
        /// 获取在途订单
        /// </summary>
        [NotNull]
        public void get_order_list([NotNull] string keyword, int day_num)
        {
            // The service takes day_num before keyword, which is the reverse of this method's
            // parameter order.
            Sing("datas", bll.GetOrderListAir(day_num, keyword, SessionHelper.oper_id));
        }

        /// <summary>
        /// 获取已完成订单
        /// </summary>
        public void get_order_list_complete([NotNull] int day_num, [NotNull] string keyword)
        {
            Sing("datas", bll.GetOrderListCom(day_num, keyword, SessionHelper.oper_id));
        }

        /// <summary>
        /// 查询组内订单信息
        /// </summary>
        public void get_group_order_list([NotNull] int day_num, [NotNull] string keyword)
        {
            Sing("datas", bll.GetGroupOrderList(day_num, keyword, SessionHelper.oper_id));
        }

        /// <summary>
        /// 获取业务员订单
        /// </summary>
        [NotNull]
        public void get_salesman_order_list(string salesman_id, string keyword)
        {
            // The list is filtered only by the supplied salesman_id and keyword; no session value
            // is passed.
            Sing("datas", bll.GetSalesmanOrderList(salesman_id, keyword));
        }

        /// <summary>
        /// 关闭订单
        /// </summary>
        [NotNull]
        public void cancel_wxpay(string ord_id)
        {
            // Unlike cancel_order, only the order number is passed, with no operator id.
            bll.CancelWXPay(ord_id);
        }

        /// <summary>
        /// 根据订单编号获取订单明细
        /// </summary>
        /// <param name="ord_id"></param>
        [NotNull]
        public void get_order(string ord_id)
        {
            tr_order m;
            DataTable dt;

            // GetOrder fills the header entity m and the item table dt, and the fields below are
            // copied from m one by one.
            bll.GetOrder(ord_id, out m, out dt);

            Sing("ord_id", m.ord_id);
            // The timestamp is written as year-month-day with a 24-hour clock and seconds.
            Sing("create_time", m.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
            Sing("sname", m.sname);
            Sing("mobile", m.mobile);
            Sing("address", m.address);
            Sing("qty", m.qty.ToString());
            Sing("amount", m.amount.ToString());
            Sing("enable_qty", m.enable_qty.ToString());
            Sing("enable_amount", m.enable_amount.ToString());
            Sing("status", m.status);
            Sing("cus_remark", m.cus_remark); 
            // The entity's cus_no goes out under the key supcust_no.
            Sing("supcust_no", m.cus_no);
            Sing("reach_time", m.reach_time); 
            Sing("lines", dt);
        }

        public void get_to_the_code()
        {
            Sing("datas", bll.GetToTheCode(SessionHelper.oper_id));
        }


        /// <summary>
        /// 查询配送单
        /// </summary>
        [NotNull]
        public void get_so_sheet_list( DateTime date1, DateTime date2, string keyword)
        {
            // This query is scoped by both the session's oper_id and supcust_no, whereas
            // get_ri_sheet_list passes only oper_id.
            Sing("datas", bll.GetSOSheetList(date1, date2, SessionHelper.oper_id, SessionHelper.supcust_no, keyword));
        }

        /// <summary>
        /// 根据配送单编号获取配送单明细
        /// </summary>
        public void get_so_sheet_detail(string sheet_no)
        {
            DataTable dt1, dt2;
            // dt1 goes out as "datas" and dt2 as "lines", the same pair shape that
            // get_ri_sheet_detail returns.
            bll.GetSOSheetDetail(sheet_no, out dt1, out dt2);
            Sing("datas", dt1);
            Sing("lines", dt2);
        }

        /// <summary>
        /// 确认收货
        /// </summary>
        [NotNull]
        public void receive_so_sheet(string sheet_no, string remark)
        {
            // The receipt is recorded against both the session's oper_id and wx_open_id, together
            // with the free-text remark.
            bll.ReceiveSOSheet(sheet_no, remark, SessionHelper.oper_id, SessionHelper.wx_open_id);
        }

        /// <summary>
        /// 查询退货单
        /// </summary>
        [NotNull]
        public void get_ri_sheet_list(DateTime date1, DateTime date2, string keyword)
        {
            Sing("datas", bll.GetRISheetList(date1, date2, SessionHelper.oper_id,keyword));
        }

        /// <summary>
        /// 根据退货单编号获取退货单明细
        /// </summary>
        [NotNull]
        public void get_ri_sheet_detail(string sheet_no)
        {
            DataTable dt1, dt2;
            bll.GetRISheetDetail(sheet_no, out dt1, out dt2);
            Sing("datas", dt1);
            Sing("lines", dt2);
        }
    }
}
