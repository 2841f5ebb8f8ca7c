/*
 * Goods endpoints for the mini-program: index goods, category lists, keyword searches, detail,
 * favourites, recent purchases, related goods and vop lookup. Each reads the customer's identity
 * and grouping from _Oper (oper_id, supcust_group, supcust_no, cus_level, wx_open_id, MerId) and
 * passes it to GoodsService with the request values. The list endpoints share one paging rule and
 * get the matching total through an out parameter, sent next to the rows.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace Api.SingOut.b2b.mina
{
    public class goods : BaseService
    {
        private readonly GoodsService bll;

        public goods()
        {
            bll = new GoodsService(GetDBContext());
        }
        /// <summary>
        /// 首页非一级商品分类商品列表接口
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_index_goods(string theme)
        {
            // Apart from theme, the selection depends only on the session's oper_id, supcust_group
            // and supcust_no.
            Sing("datas", bll.GetIndexGoods(theme, _Oper.oper_id, _Oper.supcust_group, _Oper.supcust_no));
        }

        /// <summary>
        /// 列表（一级分类）
        /// </summary>
        [MustLogin]
        public void get_cls_goods([NotNull]string cls_no, [NotNull]string theme, [NotNull]string low_price, [NotNull]string up_price, int page_no, int page_size)
        {
            // Zero means use the default of page 1 with 300 rows, while negative values pass
            // through unchanged. The other list endpoints repeat this rule.
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            var datas = bll.GetClsGoods(cls_no, theme, low_price, up_price, page_no, page_size, out total, _Oper.oper_id, _Oper.supcust_group, _Oper.supcust_no ,_Oper.cus_level);
            Sing("total", total);
            Sing("datas", datas);
        }

        /// <summary>
        /// 选择分类查询商品列表
        /// </summary>
        [MustLogin]
        public void select_cls_goods([NotNull]string cls_no, [NotNull]string keyword, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            var datas = bll.GetGoodsListByName(keyword, cls_no, page_no, page_size, out total, _Oper.oper_id, _Oper.supcust_group, _Oper.supcust_no);
            Sing("total", total);
            Sing("datas", datas);
        }

        /// <summary>
        /// 在分类中搜索
        /// </summary>
        [MustLogin]
        public void search_cls_goods([NotNull]string cls_no, [NotNull]string keyword, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            // Takes the same arguments as select_cls_goods but calls a different service method,
            // SearchGoodsListByName.
            var datas = bll.SearchGoodsListByName(keyword, cls_no, page_no, page_size, out total, _Oper.oper_id, _Oper.supcust_group, _Oper.supcust_no);
            Sing("total", total);
            Sing("datas", datas);
        }

        /// <summary>
        /// 搜索（搜索全部分类）
        /// </summary>
        [MustLogin]
        public void select_all_goods([NotNull]string keyword, [NotNull]string theme, [NotNull]string low_price, [NotNull]string up_price, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            // The argument order differs from GetClsGoods: here cus_level comes before supcust_no.
            var datas = bll.GetGoodsListByName2(keyword, theme, low_price, up_price, page_no, page_size, out total, _Oper.oper_id, _Oper.supcust_group, _Oper.cus_level, _Oper.supcust_no);
            Sing("total", total);
            Sing("datas", datas);
        }

        /// <summary>
        /// 商品明细
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_goods_detail(string goods_id)
        {
            var goods = bll.GetGoodsDetail(goods_id, _Oper.oper_id, _Oper.supcust_no);
            // As the goods model states, the detail reply carries every property, and the two
            // full-URL keys are added after them.
            OutputModel(goods);
            Sing("large_img_full_url", Appsetting.B2B_Imgsvr + goods.large_img_url);
            // The Split and Join that follow leave out the last element, which for a list ending
            // in a comma is the empty piece. "a.jpg,b.jpg," gives "a.jpg,"+prefix+"b.jpg", and the
            // leading prefix is added when the value is sent. A null or empty value sends the
            // prefix alone.
            var temp = (goods.detail_img_url ?? "").Split(',');
            string detailImgFullUrl = "";
            if (temp.Any())
            {
                detailImgFullUrl = string.Join("," + Appsetting.B2B_Imgsvr, temp, 0, temp.Length - 1);
            }
            Sing("detail_img_full_url", Appsetting.B2B_Imgsvr + detailImgFullUrl);
        }

        /// <summary>
        /// 添加收藏夹
        /// </summary>
        /// <param name="goods_id"></param>
        [MustLogin]
        [NotNull]
        public void add_collect(string goods_id)
        {
            // The favourite is recorded with the session's wx_open_id and oper_id, and the
            // service's result goes back as data.
            var data = bll.AddCollect(goods_id, _Oper.wx_open_id, _Oper.oper_id);
            Sing("data", data);
        }
        /// <summary>
        /// 取消收藏夹
        /// </summary>
        /// <param name="goods_id"></param>
        [MustLogin]
        [NotNull]
        public void del_collect(string goods_id, string cus_no)
        {
            // As in the other favourite and recent-purchase endpoints, cus_no is compared with the
            // session's oper_id before the service is called.
            if (cus_no != _Oper.oper_id) RenritroCant();
            bll.DelCollect(goods_id, cus_no);
        }
        /// <summary>
        /// 查询收藏夹
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_collect_goods(string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            // Not paged: every favourite goes out as datas.
            var dt = bll.GetMyCollectGoods(cus_no, _Oper.supcust_group, _Oper.oper_id);
            Sing("datas", dt);
        }
        /// <summary>
        /// get_collect_cls_goods
        /// </summary>
        [MustLogin]
        public void get_collect_cls_goods([NotNull]string cls_no, [NotNull]string cus_no, int page_no, int page_size)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            // The arguments follow GetMyCollectClsGoods's order: supcust_group, then supcust_no,
            // with oper_id last.
            var datas = bll.GetMyCollectClsGoods(cls_no, cus_no, page_no, page_size, out total, _Oper.supcust_group, _Oper.supcust_no, _Oper.oper_id);
            Sing("total", total);
            Sing("datas", datas);
        }
        /// <summary>
        /// 查询最近购买(分类)
        /// </summary>
        [MustLogin]
        public void get_recently_cls_goods([NotNull]string cls_no, [NotNull]string cus_no,  int page_no, int page_size)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 300;
            int total;
            var datas = bll.GetMyRecentlyClsGoods(cls_no, cus_no, page_no, page_size, out total, _Oper.supcust_group, _Oper.supcust_no, _Oper.oper_id);
            // total is sent as a string here, while the other list endpoints send the number.
            Sing("total", total.ToString());
            Sing("datas", datas);
        }
        /// <summary>
        /// 相关推荐
        /// </summary>
        /// <param name="goods_id"></param>
        [MustLogin]
        [NotNull]
        public void get_related_goods(string goods_id)
        {
            // Related goods are chosen with the session's MerId, not supcust_no or supcust_group.
            var dt = bll.GetRelatedGoodsList(goods_id, _Oper.oper_id,_Oper.MerId);
            Sing("datas", dt);
        }

        /// <summary>
        /// 查询vop商品信息
        /// </summary>
        /// <param name="vop"></param>
        [MustLogin]
        [NotNull]
        public void vopGetItems(string vop)
        {
            string qty;
            // The service returns the rows plus a separate qty text through an out parameter, and
            // both go out unchanged.
            var dt = bll.VopGetItems(vop, _Oper.supcust_no,out qty);
            Sing("qty", qty);
            Sing("list", dt);
        }
    }
}
