/*
 * Runs the purchase and goods-inspection flow for a logged-in operator: listing and viewing
 * distribution and purchase sheets, confirming supply, creating pre-orders and recording
 * inspection results. Every call goes to one BLL.wingman.NewCgAssService. On writes, the acting
 * identity comes from _Oper rather than from the request: oper_id always, and for supply and
 * pre-orders also supcust_no and oper_name.
 */
using Api.Helper.Attributes;
using Api.Model.wingman;
using Db.DbModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Api.SingOut.wingman.mina
{
    [MustLogin]
    public class newcg_ass : BaseService
    {
        readonly BLL.wingman.NewCgAssService bll;

        public newcg_ass()
        {
            bll = new BLL.wingman.NewCgAssService(GetDBContext());
        }

        /// <summary>
        /// 获取铺货单列表
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="row"></param>
        [NotNull]
        public void GetCGOrderList(DateTime begin, DateTime end, string row)
        {
            Sing("list", bll.GetCGOrderList(begin, end, row, _Oper.oper_id));
        }

        /// <summary>
        /// 获取铺货单详情
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void GetCGDetailFormElect(string sheet_no)
        {
            Sing("list", bll.GetCGDetailFormElect(sheet_no));
        }

        /// <summary>
        /// 用于需求验货获取货单
        /// </summary>
        /// <param name="sheet_no">采购订单编码 数组</param>
        [NotNull]
        public void GetCGItemDetail(List<string> sheet_no)
        {
            // Unlike CgCommit, sheet_no binds directly as a list here instead of being parsed from
            // JSON text.
            Sing("list", bll.GetCGItemDetail(sheet_no));
        }

        /// <summary>
        /// 采购订单，验货情况
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void GetPreItemDetail(string sheet_no)
        {
            Sing("list", bll.GetPreItemDetail(sheet_no));
        }

        /// <summary>
        /// 确认供应
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <param name="item_no"></param>
        /// <param name="qty"></param>
        /// <param name="price"></param>
        [NotNull]
        public void CgCommit(string sheet_no, string item_no, decimal qty, decimal price)
        {
            // sheet_no is JSON array text; the one item_no, qty and price are passed together with
            // every sheet number in it.
            var sheet_nos = JsonConvert.DeserializeObject<List<string>>(sheet_no);
            bll.CgCommit(sheet_nos, item_no, qty, price, _Oper.supcust_no, _Oper.oper_id, _Oper.oper_name);
        }

        /// <summary>
        /// 铺货单创建预订单
        /// </summary>
        /// <param name="list"></param>
        [NotNull]
        public void NewPreOrder(string list)
        {
            // list is JSON array text deserialized into NewPreOrderModel entries, and malformed
            // text throws before the service is reached.
            var model = JsonConvert.DeserializeObject<List<NewPreOrderModel>>(list);
            bll.NewPreOrder(model, _Oper.oper_id, _Oper.oper_name, _Oper.supcust_no);
        }

        /// <summary>
        /// 提交检验单信息
        /// </summary>
        /// <param name="model"></param>
        [NotNull]
        public void CheckMass(ic_t_check_mass model)
        {
            // A blank or whitespace-only sheet_no or item_no leads to RenritroError.
            if (string.IsNullOrWhiteSpace(model.sheet_no) || string.IsNullOrWhiteSpace(model.item_no)) RenritroError("失败");
            // oper_id and create_time come from the session and the server clock, replacing any
            // values posted in the model.
            model.oper_id = _Oper.oper_id;
            model.create_time = DateTime.Now;
            bll.CheckMass(model);
        }


        /// <summary>
        /// 检验单详情
        /// </summary>
        /// <param name="model"></param>
        [NotNull]
        public void CheckMassDetail(ic_t_check_mass_detail model)
        {
            // Same checks and stamping as CheckMass, applied to a detail row.
            if (string.IsNullOrWhiteSpace(model.sheet_no) || string.IsNullOrWhiteSpace(model.item_no)) RenritroError("失败");
            model.oper_id = _Oper.oper_id;
            model.create_time = DateTime.Now;
            bll.CheckMassDetail(model);
        }

        /// <summary>
        /// 获取验货记录
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void GetCheckMass(string sheet_no, int row)
        {
            // row is an int here, while GetCGOrderList takes row as a string.
            Sing("list", bll.GetCheckMass(sheet_no, row));
        }

    }
}
