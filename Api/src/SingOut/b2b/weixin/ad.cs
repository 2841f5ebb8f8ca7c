/*
 * Public ad endpoints: one lists ads by type, the other shows a single ad with its linked goods,
 * and both read through AdService. Image paths are stored as relative paths, so each is prefixed
 * with Appsetting.Imgsvr before output.
 */
using Api.Helper;
using Api.Helper.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Api.SingOut.b2b.weixin
{
    public  class ad : BaseService
    {
        readonly BLL.b2b.AdService bll;

        public ad()
        {
            bll = new BLL.b2b.AdService(GetDBContext());
        }

        public void get_list(string ad_type)
        {
            // A missing or blank type falls back to "0", so the service never receives null or
            // whitespace as the ad type.
            if (string.IsNullOrWhiteSpace(ad_type)) ad_type = "0";
            Sing("datas", bll.GetList(ad_type));
        }

        public void select([NotNull] string ad_id)
        {
            // SelectById returns the ad itself and passes its linked goods back through the out
            // list.
            var model = bll.SelectById(ad_id, out List<Api.Model.b2b.goods> listgoods);
            // datas is emitted only when goods exist; an ad without goods returns just its own
            // fields.
            if (listgoods.Any())
            {
                var list = listgoods.Select(x => new select_model
                {
                    goods_id = x.goods_id,
                    goods_name = x.goods_name,
                    prices = x.price,
                    small_img_url = x.small_img_url,
                    small_img_full_url = Appsetting.Imgsvr + x.small_img_url
                })
                    .ToList();

                Sing("datas", list);
            }

            Sing("ad_id", model.ad_id);
            Sing("ad_name",model.ad_name );
            Sing("title_img", Appsetting.Imgsvr + model.title_img );
            // detail_img holds comma-separated paths, so the server prefix goes before the first
            // path and after every comma: "a.jpg,b.jpg" becomes Imgsvr+"a.jpg,"+Imgsvr+"b.jpg". A
            // null value yields the prefix alone.
            Sing("detail_img", Appsetting.Imgsvr + (model.detail_img ?? "").Replace(",", "," + Appsetting.Imgsvr));
            Sing("ad_text", model.ad_text);
        }
        /// <summary>
        /// A flattened goods row for the ad page: price is renamed prices, and a full image URL is
        /// added beside the relative path.
        /// </summary>
        public class select_model
        {
            public string goods_id { get; set; }
            public string goods_name { get; set; }
            public string prices { get; set; }
            public string small_img_url { get; set; }
            public string small_img_full_url { get; set; }
        }
    }
}
