/*
 * Supports a logged-in store checking goods it received. It lists outgoing sales sheets, shows
 * their lines, changes line quantities, signs for sheets, records scanned differences and compares
 * scanned counts with shipped ones. It also reads and adds a supplier's two voucher images and
 * their dates. All calls go through one BLL.wingman.ShopAssService, and only GetSaleSheet adds the
 * session's oper_id and supcust_no.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Db.DbModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Api.SingOut.wingman.mina
{
    [MustLogin]
    public class shop_ass : BaseService
    {
        readonly BLL.wingman.ShopAssService bll;

        public shop_ass()
        {
            bll = new BLL.wingman.ShopAssService(GetDBContext());
        }

        /// <summary>
        /// 根据时间获取出库单
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        [NotNull]
        public void GetSaleSheet(DateTime start_time, DateTime end_time)
        {
            Sing("list", bll.GetSaleSheet(start_time, end_time, _Oper.oper_id, _Oper.supcust_no));
        }

        /// <summary>
        /// 根据ID获取出库单详情
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void GetSaleSheetDetail(string sheet_no, string keyword)
        {
            // flag is filled by the service as an out int and sent next to the data.
            var dt = bll.GetSaleSheetDetail(sheet_no, keyword, out int flag);
            Sing("data", dt);
            Sing("flag", flag);

        }

        /// <summary>
        /// 检验多张验货单的订单
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void GetSaleSheetDetails(List<string> sheet_no)
        {
            // sheet_no binds as a list, so several sheets are looked up in one request.
            var dt = bll.GetSaleSheetDetails(sheet_no);
            Sing("list", dt);
        }

        /// <summary>
        /// 修改单品数量
        /// </summary>
        /// <param name="flow_id"></param>
        /// <param name="sale_qnty"></param>
        [NotNull]
        public void ModifItemQty(int flow_id, decimal sale_qnty)
        {
            // Only flow_id and the new sale_qnty are set, identifying the line and its new
            // quantity.
            var model = new sm_t_salesheet_detail { flow_id = flow_id, sale_qnty = sale_qnty };
            bll.ModifItemQty(model);

        }

        /// <summary>
        /// 按件验货
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <param name="voucher_no"></param>
        /// <param name="list"></param>
        [NotNull]
        public void ModifItemQtyRange(string sheet_no, string voucher_no, List<sm_t_salesheet_detail> list)
        {
            // The whole list of detail rows goes to the service together with one sheet_no and
            // voucher_no.
            bll.ModifItemQtyRange(sheet_no, voucher_no, list);
        }

        [NotNull]
        public void ModifItemQtyRange2([NotNull] List<string> sheet_no, [NotNull] List<sm_t_salesheet_detail> list, string img_url)
        {
             // Like ModifItemQtyRange, but over several sheets and with an image URL instead of a
             // voucher number.
             bll.ModifItemQtyRange2(sheet_no,  list, img_url);
        }

        /// <summary>
        /// 点击签收
        /// </summary>
        /// <param name="sheet_no"></param>
        [NotNull]
        public void SignForSheet(string sheet_no)
        {
            bll.SignForSheet(sheet_no);
        }

        /// <summary>
        /// 扫描二维码商品验货
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <param name="barcode"></param>
        [NotNull]
        public void Out(string sheet_no, string barcode, string img_url ,decimal out_qty, decimal real_qty)
        {
            // Each scan produces one difference record holding both the shipped out_qty and the
            // counted real_qty.
            var model = new co_t_store_accept_diff
            {
                sheet_no = sheet_no,
                barcode = barcode,
                img_url = img_url,
                out_qty = out_qty,
                real_qty = real_qty,
            };

            bll.Check(model);

        }

        /// <summary>
        /// 扫回二维码，验证订单差异
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <param name="barcode"></param>
        /// <param name="real_qty"></param>
        [NotNull]
        public void ShopVer(string sheet_no, string barcode, int real_qty)
        {
            var dt = bll.ShopVer(barcode, sheet_no);
            // Only the last row's sale_qnty is read, so the result must hold at least one row;
            // Convert.ToInt32 turns a value such as 12.0 into 12.
            var sale_qty = Convert.ToInt32(dt.Rows[dt.Rows.Count - 1]["sale_qnty"]);
            // difference is shipped minus counted, so a sale_qnty of 10 and a real_qty of 8 give
            // 2, which is sent under sale_qty.
            var difference = sale_qty - real_qty;
            Sing("sale_qty", difference);
            // RenritroOK is reached only when difference is positive; a zero or negative
            // difference ends the method with just sale_qty sent.
            if (difference > 0) RenritroOK(difference > 0 ? "有差异" : "无差异");
        }

        /// <summary>
        /// 供应商创建预订单时调用，获取最新anx
        /// </summary>
        /// <param name="supcust_no"></param>
        [NotNull]
        public void GetSupCustVoucher(string supcust_no)
        {
            // Both URLs and both dates come back as out strings.
            bll.GetSupCustVoucher(supcust_no, out  string voucher_url1, out string voucher_url2, out string voucher_url1_date, out string voucher_url2_date);
            Sing("voucher_url1", voucher_url1);
            Sing("voucher_url2", voucher_url2);
            Sing("voucher_url1_date", voucher_url1_date);
            Sing("voucher_url2_date", voucher_url2_date);

        }

        /// <summary>
        /// 供应商创建预订单还，如果没有最新anx就添加
        /// </summary>
        /// <param name="supcust_no"></param>
        public void AddSupCustVoucher([NotNull] string supcust_no, string voucher_url1, string voucher_url2, DateTime voucher_url1_date, DateTime voucher_url2_date)
        {
            // The dates arrive here as DateTime, whereas GetSupCustVoucher returns them as
            // strings.
            var model = new ot_safe_account_flow
            {
                supcust_no = supcust_no,
                voucher_url1 = voucher_url1,
                voucher_url2 = voucher_url2,
                voucher_url1_date = voucher_url1_date,
                voucher_url2_date = voucher_url2_date
            };

            bll.AddSupCustVoucher(model);
        }
    }
}
