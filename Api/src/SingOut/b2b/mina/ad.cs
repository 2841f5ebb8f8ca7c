/*
 * Mini-program endpoints for ads: a list by type, and one ad with its goods. Stored relative image
 * paths are turned into full URLs with Appsetting.B2B_Imgsvr.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db.DbModels;
using System.Collections.Generic;
using System.Data;

namespace Api.SingOut.b2b.mina
{
    public class ad : BaseService
    {
        private readonly AdService bll;

        public ad()
        {
            bll = new AdService(GetDBContext());
        }

        /// <summary>
        /// 列表
        /// </summary>
        public void get_list(string ad_type)
        {
            // A blank or missing ad_type falls back to "0".
            if (string.IsNullOrWhiteSpace(ad_type)) ad_type = "0";
            Sing("data", bll.GetList(ad_type));
        }

        /// <summary>
        /// 选择
        /// </summary>
        public void select([NotNull] string ad_id)
        {
            List<Api.Model.b2b.goods> goods_list;
            Db.DbModels.ad ad = bll.SelectById(ad_id, out goods_list);
            // Only these five fields of each goods item go out, in this column order.
            DataTable table = new DataTable();
            table.Columns.AddRange(new[]
            {
                new DataColumn("goods_id"),
                new DataColumn("goods_name"),
                new DataColumn("prices"),
                new DataColumn("small_img_url"),
                new DataColumn("small_img_full_url"),
            });
            foreach (var r in goods_list)
            {
                string small_img_full_url = "";
                // An empty or null path gives an empty full URL rather than the bare server
                // prefix.
                if(r.small_img_url !=null && r.small_img_url != "")
                    small_img_full_url = Appsetting.B2B_Imgsvr + r.small_img_url;
                table.Rows.Add(r.goods_id, r.goods_name, r.price, r.small_img_url, small_img_full_url);
            }

            Sing("ad_id", ad.ad_id);
            Sing("ad_name", ad.ad_name);
            Sing("title_img", Appsetting.B2B_Imgsvr + ad.title_img);
            // Each comma is followed by the prefix too, so "a.jpg,b.jpg" becomes
            // prefix+"a.jpg,"+prefix+"b.jpg", and a null detail_img sends the prefix alone.
            Sing("detail_img", Appsetting.B2B_Imgsvr + (ad.detail_img ?? "").Replace(",", "," + Appsetting.B2B_Imgsvr));
            Sing("ad_text", ad.ad_text);
            Sing("datas", table);
        }
    }
}
