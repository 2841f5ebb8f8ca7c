/*
 * Purchasing-assistant endpoints for logged-in operators; class-level MustLogin makes every call
 * pass BaseService's token check first. They cover product tasks, purchase and pre-purchase lines,
 * purchased-item views, price reports, inbound orders, app orders and password change. Each method
 * binds request values, calls CgAssService on the handler's own DBContext and writes results with
 * Sing. _Oper.oper_id scopes most queries and is stored as sup_no on detail rows. List or object
 * arguments arrive as JSON text, so malformed text fails inside the method and becomes an error
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Api.BLL.wingman;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Model;
using Api.Model.wingman;
using Db.DbModels;
using Db.Mode;
using Newtonsoft.Json;

namespace Api.SingOut.wingman.mina
{
    /// <summary>
    /// 采购助理
    /// </summary>
    [MustLogin]
    public class cg_ass : BaseService
    {
        CgAssService bll;
        public cg_ass()
        {
            // The service shares the DBContext recorded in _Db, so a failing query's SQL appears
            // in the error log.
            bll = new CgAssService(GetDBContext());
        }

        #region 商品任务

        /// <summary>
        /// 获取商品任务
        /// </summary> 
        public void GetItemClsSum()
        {
            Sing("data", bll.GetItemClsSum(_Oper.oper_id));
        }

        /// <summary>
        /// 获取补货任务
        /// </summary> 
        public void GetNewItemClsSum()
        {
            // Scoped to the logged-in operator, like GetItemClsSum.
            Sing("data", bll.GetNewItemClsSum(_Oper.oper_id));
        }

        /// <summary>
        /// 获取新品数量
        /// </summary> 
        public void GetNewItemSum()
        {
            // Unlike the task queries, the new-item count gets no operator id.
            Sing("count", bll.GetNewItemSum());
        }

        /// <summary>
        /// 获取采购明细
        /// </summary> 
        /// <param name="sheet_no">采购单号json</param> 
        [NotNull]
        public void GetCGItemDetail(string sheet_no)
        {
            // sheet_no holds a JSON array of sheet numbers, e.g. ["A1","A2"], which is
            // deserialized into a list before the query.
            Sing("list", bll.GetCGItemDetail(JsonConvert.DeserializeObject<List<string>>(sheet_no)));
        }

        /// <summary>
        /// 获取新品采购明细
        /// </summary> 
        /// <param name="item_clsno">分类编号</param> 
        [NotNull]
        public void GetNewCGItemDetail(string item_clsno)
        {
            var data = bll.GetNewCGItemDetail(_Oper.oper_id,item_clsno);
            // Rows are split by is_append: "0" rows seed a lookup of plan_cg_qty by item_no, and
            // "1" rows receive additions from it.
            var list = TableConvert<NewCGItemDetail>.ConvertToList(data);

            var appends = list.Where(s => s.is_append == "1").ToList();
            Dictionary<string, decimal> exists = new Dictionary<string, decimal>();
            // item_no must be unique among "0" rows; Dictionary.Add throws on a repeat, and the
            // request then ends with an error response.
            foreach (var item in list.Where(s => s.is_append == "0").ToList())
            {
                exists.Add(item.item_no, item.plan_cg_qty);
            }
            // Each "1" row adds the matching "0" row's quantity to its own, e.g. 5 plus 3 gives 8.
            // The "0" row is unchanged, and "1" rows without a match keep their value.
            foreach (var item in appends)
            {
                if (exists.TryGetValue(item.item_no, out decimal value))
                {
                    item.plan_cg_qty += value;
                }
            }
            // The whole list is returned, with both kinds of rows.
            Sing("data", list);
        }

        /// <summary>
        /// 创建预购单
        /// <param name="supcust_no">门店编号</param>
        /// <param name="list">JSON</param>
        /// </summary>
        [NotNull]
        public void CreatePreOrder(string supcust_no, string list)
        {
            var data = JsonConvert.DeserializeObject<List<CreatePreOrderModel>>(list);
            // Only lines with ret_qty above zero are passed on, e.g. quantities 2, 0 and -1 keep
            // just the first line.
            bll.CreatePreOrder(supcust_no, data.Where(x => x.ret_qty > 0).ToList(), _Oper.oper_id);
        }
        #endregion

        #region 采购单

        /// <summary>
        /// 获取采购单记录
        /// <param name="begin">开始时间</param>
        /// <param name="end">截止时间</param>
        /// <param name="row">每页行数</param>
        /// </summary>
        [NotNull]
        public void GetCGOrderList(DateTime begin, DateTime end, string row)
        {
            // row is passed through as text together with the operator id.
            Sing("list", bll.GetCGOrderList(begin, end, row, _Oper.oper_id));
        }

        /// <summary>
        /// 获取预购单记录
        /// <param name="begin">开始时间</param>
        /// <param name="end">截止时间</param>
        /// <param name="row">每页行数</param>
        /// </summary>
        [NotNull]
        public void GetPreOrderList(DateTime begin, DateTime end, string row)
        {
            Sing("list", bll.GetPreOrderList(begin, end, row, _Oper.oper_id));
        }

        /// <summary>
        /// 获取单个采购商品信息
        /// </summary> 
        [NotNull]
        public void GetCGItemInfo(string item_no)
        {
            Sing("data", bll.GetCGItemInfo(_Oper.oper_id, item_no));
        }

        /// <summary>
        /// 增加采购商品
        /// </summary> 
        /// <param name="ph_sheet_no">采购申请单</param> 
        /// <param name="item_no">商品编码</param> 
        /// <param name="item_name">商品名称</param> 
        /// <param name="unit_no">单位</param> 
        /// <param name="sup_name">供应商名称</param> 
        /// <param name="price">采购价格</param> 
        /// <param name="order_qnty">建议采购数量</param> 
        /// <param name="cg_qty">实际采购数量</param> 
        public void AddCGItem([NotNull]string ph_sheet_no, [NotNull]string item_no, [NotNull]string item_name, [NotNull]string unit_no, [NotNull]string sup_name, [NotNull]decimal price, [NotNull]decimal order_qnty, [NotNull]decimal cg_qty, string detail_item_size)
        {
            // unit_factor is fixed at 1, and sup_no comes from the logged-in operator rather than
            // from the request.
            var model = new co_t_cg_order_app_detail()
            {
                ph_sheet_no = ph_sheet_no,
                item_no = item_no,
                item_name = item_name,
                unit_factor = 1,
                unit_no = unit_no,
                sup_no = _Oper.oper_id,
                sup_name = sup_name,
                price = price,
                order_qnty = order_qnty,
                cg_qty = cg_qty
            };
            model.detail_item_size = detail_item_size;
            // Server local time at the moment of the call.
            model.create_time = DateTime.Now;
            bll.AddCGItem(model);
        }

        /// <summary>
        /// 增加多个采购商品
        /// </summary> 
        /// <param name="ph_sheet_no">采购申请单</param> 
        /// <param name="item_no">商品编码</param> 
        /// <param name="item_name">商品名称</param> 
        /// <param name="unit_no">单位</param> 
        /// <param name="sup_name">供应商名称</param> 
        /// <param name="price">采购价格</param> 
        /// <param name="order_qnty">建议采购数量</param> 
        /// <param name="cg_qty">实际采购数量</param> 
        public void AddCGItemMany([NotNull]string ph_sheet_no, [NotNull]string item_no, [NotNull]string item_name, [NotNull]string unit_no, [NotNull]string sup_name, [NotNull]decimal price, [NotNull]decimal order_qnty, [NotNull]decimal cg_qty,string detail_item_size)
        {
            // Builds the same line as AddCGItem, with detail_item_size and create_time set in the
            // initializer, but hands it to the service's AddCGItemMany.
            var model = new co_t_cg_order_app_detail()
            {
                ph_sheet_no = ph_sheet_no,
                item_no = item_no,
                item_name = item_name,
                unit_factor = 1,
                unit_no = unit_no,
                sup_no = _Oper.oper_id,
                sup_name = sup_name,
                price = price,
                order_qnty = order_qnty,
                cg_qty = cg_qty,
                detail_item_size=detail_item_size,
                create_time = DateTime.Now
            };
            bll.AddCGItemMany(model);
        }

        /// <summary>
        /// 修改采购商品
        /// </summary> 
        /// <param name="item_no">商品编码</param> 
        /// <param name="unit_no">单位</param> 
        /// <param name="sup_name">供应商名称</param> 
        /// <param name="price">采购价格</param> 
        /// <param name="cg_qty">实际采购数量</param> 
        [NotNull]
        public void ModifyCGItem(string item_no, string unit_no, string sup_name, decimal price, decimal cg_qty)
        {
            // Only these fields are filled; ph_sheet_no, item_name, order_qnty and the rest keep
            // their default values.
            var model = new co_t_cg_order_app_detail()
            {
                item_no = item_no,
                unit_no = unit_no,
                sup_no = _Oper.oper_id,
                sup_name = sup_name,
                price = price,
                cg_qty = cg_qty
            };
            bll.ModifyCGItem(model);
        }

        /// <summary>
        /// 检测是否已经存在采购单
        /// </summary> 
        /// <param name="item_no">商品编码</param> 
        [NotNull]
        public void ExistItem(string item_no)
        {
            // The out model's fields are written whatever the flag is. Amounts use two fixed
            // decimals, e.g. 3.5 becomes "3.50".
            var exist = bll.ExistItem(_Oper.oper_id, item_no, out co_t_cg_order_app_detail model);
            Sing("flag", exist ? "1" : "0");
            Sing("unit_no", model.unit_no);
            Sing("sup_name", model.sup_name);
            Sing("item_name", model.item_name);
            Sing("price", model.price.ToString("0.00"));
            Sing("order_qnty", model.order_qnty.ToString("0.00"));
            Sing("cg_qty", model.cg_qty.ToString("0.00"));
        }
        #endregion

        #region 预购

        /// <summary>
        /// 获取预购商品小计
        /// </summary> 
        public void GetPreCGSum()
        {
            // Summary scoped to the logged-in operator.
            Sing("data", bll.GetPreCGSum(_Oper.oper_id));
        }
        /// <summary>
        /// 获取预购明细
        /// </summary> 
        /// <param name="key">查询关键字</param> 
        /// <param name="row">行数</param> 
        public void GetPreCGItemDetail(string key, [NotNull]string row)
        {
            // key is passed on as given and may be empty, since only row carries NotNull.
            Sing("list", bll.GetPreCGItemDetail(key, row, _Oper.oper_id));
        }

        /// <summary>
        /// 获取预购商品明细
        /// </summary> 
        [NotNull]
        public void GetPreCGItemInfo(string item_no)
        {
            Sing("data", bll.GetPreCGItemInfo(_Oper.oper_id, item_no));
        }

        /// <summary>
        /// 增加预购商品
        /// </summary> 
        /// <param name="item_no">商品编码</param> 
        /// <param name="item_name">商品名称</param> 
        /// <param name="unit_no">单位</param> 
        /// <param name="sup_name">供应商名称</param> 
        /// <param name="price">采购价格</param> 
        /// <param name="cg_qty">预购数量</param>
        [NotNull]
        public void AddPreCGItem(string item_no, string item_name, string unit_no, string sup_name, decimal price, decimal cg_qty)
        {
            // Unlike AddCGItem, no sheet number, suggested quantity or detail size is set.
            var model = new co_t_cg_order_app_detail()
            {
                item_no = item_no,
                item_name = item_name,
                unit_factor = 1,
                unit_no = unit_no,
                sup_no = _Oper.oper_id,
                sup_name = sup_name,
                price = price,
                cg_qty = cg_qty,
                create_time = DateTime.Now
            };
            bll.AddPreCGItem(model);
        }

        /// <summary>
        /// 修改预购商品
        /// </summary> 
        /// <param name="item_no">商品编码</param> 
        /// <param name="unit_no">单位</param> 
        /// <param name="sup_name">供应商名称</param> 
        /// <param name="price">采购价格</param> 
        /// <param name="cg_qty">预购数量</param>
        [NotNull]
        public void ModifyPreCGItem(string item_no, string unit_no, string sup_name, decimal price, decimal cg_qty)
        {
            var model = new co_t_cg_order_app_detail()
            {
                item_no = item_no,
                unit_no = unit_no,
                sup_no = _Oper.oper_id,
                sup_name = sup_name,
                price = price,
                cg_qty = cg_qty
            };
            bll.ModifyPreCGItem(model);
        }

        /// <summary>
        /// 检测是否已经存在预购单
        /// </summary> 
        /// <param name="item_no">商品编码</param> 
        [NotNull]
        public void ExistPreItem(string item_no)
        {
            // Written like ExistItem but without order_qnty.
            var exist = bll.ExistPreItem(_Oper.oper_id, item_no, out co_t_cg_order_app_detail model);
            Sing("flag", exist ? "1" : "0");
            Sing("unit_no", model.unit_no);
            Sing("sup_name", model.sup_name);
            Sing("item_name", model.item_name);
            Sing("price", model.price.ToString("0.00"));
            Sing("cg_qty", model.cg_qty.ToString("0.00"));
        }
        #endregion

        /// <summary>
        /// 获取已采购商品详情
        /// </summary> 
        /// <param name="item_clsno">分类编号</param> 
        ///<param name="key">查询关键字</param> 
        public void GetYCGItem([NotNull]string item_clsno, string key)
        {
            // Neither this query nor GetYCGDetail receives the operator id.
            Sing("data", bll.GetYCGItem(item_clsno,key));
        }

        /// <summary>
        /// 获取已采购商品详情
        /// </summary> 
        /// <param name="item_no">商品编号</param> 
        [NotNull]
        public void GetYCGDetail(string item_no)
        {
            var model = bll.GetYCGDetail(item_no);
            // Header fields are flattened into top-level keys, and the lines go under data.
            Sing("item_no", model.hand.item_no);
            Sing("item_name", model.hand.item_name);
            Sing("item_size", model.hand.item_size);
            Sing("unit", model.hand.unit_no);
            // Two fixed decimals, e.g. 10 becomes "10.00".
            Sing("plan_qty", model.hand.plan_qty.ToString("0.00"));
            Sing("data", model.list);
        }

        /// <summary>
        /// 商品搜索
        /// </summary> 
        /// <param name="key">查询关键字</param> 
        /// <param name="row">行数</param> 
        public void GetItemList(string key, [NotNull]string row)
        {
            // Searches without the operator id; row is required, while key may be empty.
            Sing("list", bll.GetItemList(key, row));
        }
        #region 捕捉助理

        /// <summary>
        /// 获取条码信息
        /// BarCode 条码
        /// </summary>
        [NotNull]
        public void GetBarCode(string BarCode)
        {
            // The result is written under list as the service returns it.
            Sing("list", bll.GetBarCode(BarCode));
        }

        /// <summary>
        /// 上报新价格
        /// </summary> 
        /// <param name="model">上报实体</param>  
        [NotNull]
        public void ReportNewPrice(string model)
        {
            // model is JSON text deserialized into ReportPriceModel; the response carries only the
            // status fields.
            bll.ReportNewPrice(JsonConvert.DeserializeObject<ReportPriceModel>(model));
        }
        #endregion

        /// <summary>
        /// 获取上报列表
        /// </summary> 
        [NotNull]
        public void GetReportList(string item_no)
        {
            var model = bll.GetReportList(item_no);
            Sing("item_no", model.hand.item_no);
            Sing("item_name", model.hand.item_name);
            // "0.##" drops trailing zeros, e.g. 12.50 becomes "12.5" and 12.00 becomes "12".
            Sing("price", model.hand.price.ToString("0.##"));
            Sing("base_price", model.hand.base_price.ToString("0.##"));
            Sing("unit_no", model.hand.unit_no);
            Sing("list", model.body);
        }

        /// <summary>
        /// 获取上报详情
        /// </summary> 
        [NotNull]
        public void GetReportDetail(int report_id)
        {
            var model = bll.GetReportDetail(report_id);
            Sing("item_no", model.item_no);
            Sing("item_name", model.item_name);
            Sing("oper_id", model.oper_id);
            Sing("oper_name", model.oper_name);
            Sing("unit_no", model.unit_no);
            Sing("price", model.price.ToString("0.##"));
            Sing("base_price", model.base_price.ToString("0.##"));
            Sing("newprice", model.newprice.ToString("0.##"));
            // Date only, without the time part.
            Sing("createDate", model.createDate.ToString("yyyy-MM-dd"));
            Sing("img_url1", model.img_url1);
            Sing("img_url2", model.img_url2);
            Sing("img_url3", model.img_url3);
            Sing("latitude", model.latitude);
            Sing("longitude", model.longitude);
        }

        /// <summary>
        /// 获取入库单列表
        /// </summary>
        /// <param name="key">查询关键字</param>
        /// <param name="row">行数</param> 
        /// <param name="start_time">开始时间</param>
        /// <param name="end_time">截止时间</param>
        [NotNull]
        public void GetCgOrderMain(string key, string row, DateTime start_time, DateTime end_time)
        {
            // The argument order differs from the endpoint: the service takes the time range
            // first, then key, row and operator id.
            Sing("list", bll.GetCgOrderMain(start_time, end_time, key, row, _Oper.oper_id));
        }

        /// <summary>
        /// 获取入库单详情
        /// </summary>
        /// <param name="sheet_no">入库单单号</param>
        [NotNull]
        public void GetCgOrderDetail(string sheet_no)
        {
            var model = bll.GetCgOrderDetail(sheet_no);
            // Header fields become top-level keys and the detail rows go under list.
            Sing("sheet_no", model.hand.sheet_no);
            Sing("branch_no", model.hand.branch_no);
            Sing("oper_name", model.hand.oper_name);
            Sing("oper_date", model.hand.oper_date.ToString("yyyy-MM-dd"));
            Sing("sup_no", model.hand.sup_no);
            Sing("sup_name", model.hand.sup_name);
            Sing("show_num", model.hand.show_num);
            Sing("ask_no", model.hand.ask_no);
            Sing("list", model.body);
        }

        /// <summary>
        /// 获取入库单详情(集)
        /// </summary>
        /// <param name="sheet_no">入库单单号</param> 
        [NotNull]
        public void GetCgOrderDetailRange(string sheet_no)
        {
            // sheet_no is a JSON array of sheet numbers, as in GetCGItemDetail.
            Sing("list", bll.GetCgOrderDetailRange(JsonConvert.DeserializeObject<List<string>>(sheet_no)));
        }
 
        /// <summary>
        /// 修改原价
        /// </summary>
        [NotNull]
        public void updateBasePrice(string item_no, decimal basePrice)
        {
            // No operator id is passed, so the call does not depend on who is logged in.
            bll.updateBasePrice(item_no, basePrice);
        }
        /// <summary>
        ///  APP 收银订单
        /// </summary>
        /// <param name="cust_no">客户卡号</param>
        /// <param name="pay_way">支付方式</param>
        /// <param name="trans_no">支付编号</param>
        /// <param name="inout_amount">实付金额</param>
        /// <param name="total_amount">合计金额</param>
        /// <param name="discount">折扣金额</param>
        /// <param name="list">商品列表</param> 
        [NotNull]
        public void AddOrder(string cust_no, string pay_way, string trans_no, decimal inout_amount, decimal total_amount, decimal discount, string list)
        {
            // The header is built from the bound values plus the operator id; list is JSON text of
            // AddOrderItem lines.
            var model=new AddOrderModel()
            {
                cust_no= cust_no,
                oper_id = _Oper.oper_id,
                pay_way= pay_way,
                trans_no= trans_no,
                inout_amount= inout_amount,
                total_amount= total_amount,
                discount= discount,
            };
            model.itemlist = JsonConvert.DeserializeObject<List<AddOrderItem>>(list);
            // supcust_no comes from _Oper, so its value depends on which token header filled it.
            bll.AddOrder(model, _Oper.supcust_no);
        }

        /// <summary>
        /// 订单确认
        /// </summary>
        /// <param name="pick_barcode">二维码</param>
        [NotNull]
        public void ScanOrder(string pick_barcode)
        {
            // The operator id goes with the scanned code.
            bll.ScanOrder(pick_barcode, _Oper.oper_id);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpass">原始密码</param>
        /// <param name="newpass">新密码</param>
        [NotNull]
        public void ChangePassword(string oldpass, string newpass)
        {
            // Both passwords show as "***" in the request log because their keys contain "pass".
            bll.ChangePassword(oldpass, newpass, _Oper.oper_id);
        }
    }
}
