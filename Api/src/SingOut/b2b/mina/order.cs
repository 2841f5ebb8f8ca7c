/*
 * Exposes order actions for the current operator: creating orders (cash on delivery, from menu
 * sheets, by WeChat payment or by payment QR code), editing, cancelling and listing them, and
 * querying delivery and return sheets. Each method is a thin wrapper. It passes its arguments,
 * plus oper_id, wx_open_id, MerId and supcust_no taken from _Oper, to one OrderService built in
 * the constructor, then hands the results to Sing. The creating methods call
 * CheckLoginTime.check_login first and reject the request before OrderService is reached.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;
using Db.DbModels;
using System;
using System.Collections.Generic;
using System.Data;

namespace Api.SingOut.b2b.mina
{
    [MustLogin]
    public class order : BaseService
    {
        /// <summary>
        /// Single OrderService shared by every action of this instance, built on the context from
        /// GetDBContext, so all calls here work on that one context.
        /// </summary>
        private readonly OrderService bll;

        public order()
        {
            this.bll = new OrderService(this.GetDBContext());
        }

        /// <summary>
        /// 创建订单(货到付款)
        /// </summary>
        public void create([NotNull]String goods_ids, [NotNull]int ads_id, [NotNull]String pay_type, [NotNull]String distribution_type, [NotNull]String cus_no, [NotNull]String salesman_id, String reach_time, String cus_remark)
        {
            // Order creation is refused when check_login returns false. The message quotes
            // Appsetting.Start_shop_time and Appsetting.End_shop_time as the ordering window. The
            // same guard is repeated in create_by_menu, create_by_wxpay and pre_create_wxpay.
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            string out_ord_id;
            // The new order id comes back through out_ord_id and is returned as ord_id. The
            // trailing arguments identify the operator from _Oper, and the literal "APP" is passed
            // last.
            this.bll.Create(goods_ids, ads_id, pay_type, distribution_type, out out_ord_id, reach_time, cus_remark, cus_no, salesman_id,
                this._Oper.oper_id, _Oper.wx_open_id, _Oper.MerId, _Oper.supcust_no, "APP");
            this.Sing("ord_id", out_ord_id);
        }

        public void refund_order([NotNull]string origin_sheet_no, String cus_remark, String img_urls, [NotNull]List<tr_order_item> items)
        {
            // A whitespace-only origin_sheet_no and an items list with zero entries are both
            // rejected here, before OrderService.refund_order is called.
            if (string.IsNullOrWhiteSpace(origin_sheet_no))
            {
                throw new RenritroException(RestType.RestError, "缺少出库单号参数！");
            }
            if (items == null || items.Count == 0)
            {
                throw new RenritroException(RestType.RestError, "没有退货明细，必须要有退货明细才能退货！");
            }

            // The return is filed under the operator's own supcust_no, not under a customer number
            // from the request.
            this.bll.refund_order(origin_sheet_no, this._Oper.supcust_no, cus_remark, img_urls, items, 
                this._Oper.oper_id, _Oper.wx_open_id, _Oper.MerId);
        }

        /// <summary>
        /// 创建订单
        /// </summary>
        public void create_by_menu(String sheet_nos, int ads_id, String pay_type, String cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            // sheet_nos is passed on as one string, and no order id is returned to the caller,
            // unlike create.
            this.bll.CreateByMenu(sheet_nos, ads_id, pay_type, cus_remark, this._Oper.oper_id, _Oper.wx_open_id, _Oper.MerId);
        }



        /// <summary>
        /// 修改快销品订单(按菜编进来的订单)
        /// </summary>
        [NotNull]
        public void upd_order(String ord_id, String supcust_no, DateTime use_date1, String sname, String mobile, String json)
        {
            // Builds the replacement line list from the datas array in json. When datas reads as
            // empty, the loop is skipped and UpdateByMenu receives an empty list. Every entry is
            // stamped with the ord_id parameter, so an entry with goods_id G1, qty "2" and price
            // "3.5" becomes a line of this order with qty 2 and price 3.5 after Conv.ToDecimal.
            ReadContextByJson rj = new ReadContextByJson(json);
            List<tr_order_item> lines = new List<tr_order_item>();
            if (rj.Read("datas") != "")
            {
                foreach (ReadContextByJson rj_line in rj.ReadList("datas"))
                {
                    tr_order_item line = new tr_order_item
                    {
                        ord_id = ord_id,
                        goods_id = rj_line.Read("goods_id"),
                        qty = Conv.ToDecimal(rj_line.Read("qty")),
                        price = Conv.ToDecimal(rj_line.Read("price")),
                        remark = rj_line.Read("remark")
                    };
                    lines.Add(line);
                }
            }
            this.bll.UpdateByMenu(ord_id, supcust_no, use_date1, sname, mobile, lines, this._Oper.oper_id);
        }
        [NotNull]
        public void del_order(String ord_id)
        {
            this.bll.DelOrder(ord_id);
        }
        [NotNull]
        public void get_cg_order_list(String date1, String date2)
        {
            // date1 and date2 stay strings and are handed to GetMenuOrderList unparsed, together
            // with the operator's oper_id.
            this.Sing("datas", this.bll.GetMenuOrderList(date1, date2, this._Oper.oper_id));
        }
        /// <summary>
        /// 创建快销品订单(货到付款) 微信支付
        /// </summary>
        public void create_by_wxpay([NotNull]String open_id, [NotNull]String goods_ids, [NotNull]int ads_id, [NotNull]String distribution_type, [NotNull]String cus_no, [NotNull]String salesman_id, String reach_time, String cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            String task_no;
            String out_ord_id;
            // Besides the order id, this path returns the task_no filled by CreateWXPay. open_id
            // comes from the request and is passed separately from _Oper.wx_open_id, which is also
            // supplied.
            this.bll.CreateWXPay(open_id, out task_no, out out_ord_id, goods_ids, ads_id, distribution_type, reach_time, cus_remark, cus_no, salesman_id, this._Oper.oper_id, _Oper.wx_open_id, _Oper.MerId, _Oper.supcust_no, "APP");
            this.Sing("task_no", task_no);
            this.Sing("ord_id", out_ord_id);
        }
        /// <summary>
        /// 创建快销品预订单(货到付款) 微信支付 返回二维码
        /// </summary>
        public void pre_create_wxpay([NotNull]String goods_ids, [NotNull]int ads_id, [NotNull]String distribution_type, [NotNull]String cus_no, [NotNull]String salesman_id, String reach_time, String cus_remark)
        {
            if (!CheckLoginTime.check_login())
            {
                throw new RenritroException(RestType.RestError, "已停止下单!<br>下单时间 " + Appsetting.Start_shop_time + "至" + Appsetting.End_shop_time);
            }
            string qrcode_url, out_ord_id;
            String prepay_id;
            decimal amt;
            this.bll.CreateWXQRCodePay(goods_ids, ads_id, distribution_type, reach_time, cus_remark, cus_no, salesman_id,
                out prepay_id, out qrcode_url, out out_ord_id, out amt, this._Oper.oper_id, _Oper.wx_open_id, _Oper.MerId, _Oper.supcust_no, "APP");
            this.Sing("prepay_id", prepay_id);
            this.Sing("qrcode_url", qrcode_url);
            this.Sing("ord_id", out_ord_id);
            // amt is formatted with two decimals, so 12.5 is returned as "12.50".
            this.Sing("amt", amt.ToString("F2"));
        }
        [NotNull]
        public void get_build_status(String ord_id)
        {
            this.Sing("build_status", this.bll.GetOrderBuildStatus(ord_id));
        }
        [NotNull]
        public void cancel_order(String ord_id)
        {
            this.bll.CancelOrder(ord_id, this._Oper.oper_id);
        }

        [NotNull]
        public void get_order_list([NotNull]String keyword, int day_num)
        {
            // The service call takes day_num before keyword, the reverse of this method's
            // parameter order. get_order_list_complete and get_group_order_list declare day_num
            // first instead.
            this.Sing("datas", this.bll.GetOrderListAir(day_num, keyword, this._Oper.oper_id));
        }
        public void get_order_list_complete([NotNull]int day_num, [NotNull]String keyword)
        {
            this.Sing("datas", this.bll.GetOrderListCom(day_num, keyword, this._Oper.oper_id));
        }
        public void get_group_order_list([NotNull]int day_num, [NotNull]String keyword)
        {
            this.Sing("datas", this.bll.GetGroupOrderList(day_num, keyword, this._Oper.oper_id));
        }
        [NotNull]
        public void get_salesman_order_list(String salesman_id, String keyword)
        {
            this.Sing("datas", this.bll.GetSalesmanOrderList(salesman_id, keyword));
        }
        [NotNull]
        public void cancel_wxpay(String ord_id)
        {
            this.bll.CancelWXPay(ord_id);
        }
        [NotNull]
        public void get_order(String ord_id)
        {
            tr_order ord;
            DataTable lines;
            this.bll.GetOrder(ord_id, out ord, out lines);
            // Copies the order header field by field into the reply. create_time is formatted as
            // yyyy-MM-dd HH:mm:ss, and numeric fields are turned into strings with ToString.
            this.Sing("ord_id", ord.ord_id);
            this.Sing("create_time", ord.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
            this.Sing("sname", ord.sname);
            this.Sing("mobile", ord.mobile);
            this.Sing("address", ord.address);
            this.Sing("qty", ord.qty.ToString());
            this.Sing("amount", ord.amount.ToString());
            this.Sing("enable_qty", ord.enable_qty.ToString());
            this.Sing("enable_amount", ord.enable_amount.ToString());
            this.Sing("status", ord.status);
            this.Sing("cus_remark", ord.cus_remark);
            // The reply field supcust_no carries the order's cus_no value.
            this.Sing("supcust_no", ord.cus_no);
            this.Sing("reach_time", ord.reach_time);
            // lines is the DataTable of order lines filled by GetOrder, handed to Sing as is.
            this.Sing("lines", lines);
        }
        public void get_to_the_code()
        {
            this.Sing("datas", this.bll.GetToTheCode(this._Oper.oper_id));
        }
        /// <summary>
        /// 查询配送送货单列表
        /// </summary>
        [NotNull]
        public void get_so_sheet_list(DateTime date1, DateTime date2, String keyword)
        {
            // Delivery sheets are filtered by both oper_id and the operator's supcust_no, while
            // get_ri_sheet_list passes only oper_id.
            this.Sing("datas", this.bll.GetSOSheetList(date1, date2, this._Oper.oper_id, this._Oper.supcust_no, keyword));
        }
        /// <summary>
        /// 根据送货单号查询详细 
        /// </summary>
        public void get_so_sheet_detail(String sheet_no)
        {
            DataTable dt, lines;
            // GetSOSheetDetail fills the sheet header and its lines as two DataTables, which are
            // returned as datas and lines.
            this.bll.GetSOSheetDetail(sheet_no, out dt, out lines);
            this.Sing("datas", dt);
            this.Sing("lines", lines);
        }
        /// <summary>
        /// 单单确认送货或退货账单
        /// </summary>
        [NotNull]
        public void receive_so_sheet(String sheet_no, String remark)
        {
            // The operator's wx_open_id is passed along with oper_id and the remark.
            this.bll.ReceiveSOSheet(sheet_no,  remark, this._Oper.oper_id, this._Oper.wx_open_id);
        }
        /// <summary>
        /// 查询退货单单
        /// </summary>
        [NotNull]
        public void get_ri_sheet_list(DateTime date1, DateTime date2, String keyword)
        {
            this.Sing("datas", this.bll.GetRISheetList(date1, date2, this._Oper.oper_id, keyword));
        }
        /// <summary>
        /// 根据单号查询退货单的明细 
        /// </summary>
        [NotNull]
        public void get_ri_sheet_detail(String sheet_no)
        {
            DataTable dt, lines;
            this.bll.GetRISheetDetail(sheet_no, out dt, out lines);
            this.Sing("datas", dt);
            this.Sing("lines", lines);
        }
    }
}
