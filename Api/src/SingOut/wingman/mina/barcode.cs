/*
 * Barcode endpoints without a login requirement: a barcode's certificate and a batch's flow are
 * read through BarCodeService, and every property of the result is written as a string field.
 */
using Db.Mode;
using Api.Helper.Attributes;
using Api.Helper;
using Api.BLL.wingman;
using Newtonsoft.Json;
using Db.DbModels;
using Api.Model.wingman;

namespace Api.SingOut.wingman.mina
{
     /// <summary>
     /// 条码操作
     /// </summary>
    public class barcode : BaseService
    {
        BarCodeService bll;
        public barcode()
        {
            bll = new BarCodeService(GetDBContext());
        }
        /// <summary>
        /// 条码凭证查询
        /// </summary>
        /// <param name="barcode">条码</param>
        [NotNull]
        public void BarcodeVoucher(string barcode, string batch_num)
        {
            var item = bll.BarcodeGetItemCertificate(barcode, batch_num);
            // A null item makes OutputModel throw, so the client gets an error response instead of
            // empty fields.
            OutputModel(item);
        }
        /// <summary>
        /// 批次流向
        /// </summary>
        public void GetFlow([NotNull]string batch_num, string stock_batch_no, string pick_barcode)
        {
            var model = bll.GetFlow(batch_num, stock_batch_no, pick_barcode);
            OutputModel(model);
        }
    }
}
