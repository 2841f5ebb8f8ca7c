/*
 * Each instance links one image URL to a sheet_no under an integer id.
 */
namespace Db.DbModels
{
    //收款图片
    public class sm_t_salesheet_recpay_img
    {
        public int id { get; set; }
        public string sheet_no { get; set; }
        public string img_url { get; set; }
    }
}
