using System.Web;

namespace Api.Model.wingman
{
    /// <summary>
    /// Carries the same voucher fields as GetVercherMod, plus sheet_no and supcust_no. The four
    /// photo slots are a fixed count, and extra photos have nowhere to go.
    /// </summary>
    public class UpdateItemCertificateMod
    {
        /// <summary>
        /// 预入库单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 供应商帐套
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 票证照片1
        /// </summary>
        public string voucher_url1 { get; set; }

        /// <summary>
        /// 票证照片2
        /// </summary>
        public string voucher_url2 { get; set; }

        /// <summary>
        /// 票证照片3
        /// </summary>
        public string voucher_url3 { get; set; }

        /// <summary>
        /// 票证照片4
        /// </summary>
        public string voucher_url4 { get; set; }

        /// <summary>
        /// 票证单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 备用
        /// </summary>
        public string ms_other { get; set; }
    }
}
