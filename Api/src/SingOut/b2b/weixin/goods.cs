/*
 * Goods catalogue endpoints, all answered by GoodsService: home-page goods, category browsing,
 * keyword search, detail pages, favourites, browsing history and related goods. Queries pass the
 * session's operator id, customer group and customer number, and two of them also pass the
 * customer level. Paged calls share one convention: a zero page number or page size means unset,
 * and the total row count comes back through an out parameter beside the DataTable. Calls that
 * take cus_no compare it with SessionHelper.oper_id and call RenritroCant when they differ.
 */
using Api.BLL.b2b;
using Api.Helper;
using System.Web;
using Api.Helper.Attributes;
using System.Data;


namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 商品
    /// </summary>
    public class goods : BaseService
    {
        private readonly GoodsService bll;
        public goods()
        {
            bll = new GoodsService(GetDBContext());
        }

        #region 公共无需校验登录接口

        /// <summary>
        /// 获取首页商品
        /// </summary>
        /// <param name="theme"></param>
        [NotNull]
        public void get_index_goods(string theme)
        {
            // This method has no MustLogin attribute, and the session values are passed in
            // whatever state they currently hold.
            Sing("datas", bll.GetIndexGoods(theme, SessionHelper.oper_id, SessionHelper.supcust_group,SessionHelper.supcust_no));
        }


        #endregion

        #region 需要强校验登录接口

        /// <summary>
        /// 根据分类获取商品
        /// </summary>
        [MustLogin]
        public void get_cls_goods([NotNull]string cls_no, [NotNull]string theme, [NotNull]string low_price, [NotNull]string up_price, int page_no, int page_size)
        {
            // Zero means unset for both paging values: page_no 0 becomes page 1 and page_size 0
            // becomes 9999, so a call with both left at 0 asks for up to 9999 rows of the first
            // page.
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;
            // Argument order matters for this call: cus_level comes last here, while
            // select_all_goods passes it before supcust_no.
            DataTable dt = bll.GetClsGoods(cls_no, theme, low_price, up_price, page_no, page_size, out total, SessionHelper.oper_id, SessionHelper.supcust_group,SessionHelper.supcust_no,SessionHelper.cus_level);
            Sing("total", total);
            Sing("datas", dt);
        }

        /// <summary>
        /// 模糊搜索商品
        /// 根据分类搜索商品（与搜索商品查询无差异 点击商品搜索向导）
        /// 搜索组内商品 与搜索商品接口无差异 不分组
        /// </summary>
        [MustLogin]
        public void select_cls_goods([NotNull]string cls_no, [NotNull]string keyword, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;
            // The keyword comes before cls_no here, the reverse of this method's own parameter
            // order.
            DataTable dt = bll.GetGoodsListByName(keyword, cls_no, page_no, page_size, out total, SessionHelper.oper_id, SessionHelper.supcust_group,SessionHelper.supcust_no);
            Sing("total", total);
            Sing("datas", dt);
        }

        /// <summary>
        /// 模糊搜索商品
        /// 根据分类搜索商品（与搜索商品查询无差异）
        /// </summary>
        [MustLogin]
        public void search_cls_goods([NotNull]string cls_no, [NotNull]string keyword, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;
            // SearchGoodsListByName receives the same arguments as GetGoodsListByName in
            // select_cls_goods; only the service method differs.
            DataTable dt = bll.SearchGoodsListByName(keyword, cls_no, page_no, page_size, out total, SessionHelper.oper_id, SessionHelper.supcust_group,SessionHelper.supcust_no);
            Sing("total", total);
            Sing("datas", dt);
        }

        /// <summary>
        /// 模糊搜索商品
        /// 搜索商品 不分组 无分类
        /// </summary>
        [MustLogin]
        public void select_all_goods([NotNull]string keyword, [NotNull]string theme, [NotNull]string low_price, [NotNull]string up_price, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;

            // This is the only search here with theme and price bounds but no category.
            DataTable dt = bll.GetGoodsListByName2(keyword, theme, low_price, up_price, page_no, page_size, out total, SessionHelper.oper_id, SessionHelper.supcust_group, SessionHelper.cus_level, SessionHelper.supcust_no);
            Sing("total", total);
            Sing("datas", dt);
        }
        #endregion

        /// <summary>
        /// 获取商品详情（公共接口无需验证）
        /// </summary>
        /// <param name="goods_id"></param>
        [NotNull]
        public void get_goods_detail(string goods_id)
        {
            // The detail is looked up by goods id together with the session's operator id and
            // customer number, then handed to OutputModel before the extra keys below are added.
            Api.Model.b2b.goods m = bll.GetGoodsDetail(goods_id, SessionHelper.oper_id, SessionHelper.supcust_no);
            OutputModel(m);

            // The image paths are sent as stored, and the B2B image-server base is sent separately
            // as imgsvr; the ad endpoints use Appsetting.Imgsvr instead.
            Sing("imgsvr", Appsetting.B2B_Imgsvr);
            Sing("large_img_full_url", m.large_img_url);
            Sing("detail_img_full_url", m.detail_img_url);
        }


        #region 我的收藏
        /// <summary>
        /// 收藏商品
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="cus_no"></param>
        [MustLogin]
        [NotNull]
        public void add_collect(string goods_id, string open_id, string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            // AddCollect returns a string, which is passed back unchanged under data.
            string data = bll.AddCollect(goods_id, open_id, cus_no);

            Sing("data", data);
        }

        /// <summary>
        /// 取消收藏商品
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="cus_no"></param>
        [MustLogin]
        [NotNull]
        public void del_collect(string goods_id, string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            bll.DelCollect(goods_id, cus_no);
        }

        /// <summary>
        /// 查询我收藏的商品
        /// </summary>
        /// <param name="cus_no"></param>
        [MustLogin]
        [NotNull]
        public void get_collect_goods(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            // For this call supcust_group comes before oper_id, so the order differs from the
            // search methods.
            DataTable dt = bll.GetMyCollectGoods(cus_no, SessionHelper.supcust_group,SessionHelper.oper_id);

            Sing("datas", dt);
        }

        /// <summary>
        /// 根据分类 查询 我收藏的商品
        /// </summary>
        /// <param name="cls_no"></param>
        /// <param name="cus_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        [MustLogin]
        public void get_collect_cls_goods([NotNull] string cls_no, [NotNull] string cus_no, int page_no, int page_size)
        {
            // The ownership check runs before the paging defaults are applied.
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;

            DataTable dt = bll.GetMyCollectClsGoods(cls_no, cus_no, page_no, page_size, out total, SessionHelper.supcust_group,SessionHelper.supcust_no,SessionHelper.oper_id);
            Sing("total", total);
            Sing("datas", dt);
        }

        #endregion

        #region 足迹

        /// <summary>
        /// 查看我在分类中查看过的商品
        /// </summary>
        [MustLogin]
        public void get_recently_cls_goods([NotNull] string cls_no, [NotNull] string cus_no, int page_no, int page_size)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;

            DataTable dt = bll.GetMyRecentlyClsGoods(cls_no, cus_no, page_no, page_size, out total, SessionHelper.supcust_group,SessionHelper.supcust_no,SessionHelper.oper_id);
            // total is sent as a string here, whereas the other paged methods send the int.
            Sing("total",total.ToString());
            Sing("datas", dt);
        }

        #endregion

        /// <summary>
        /// 获取相关商品
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_related_goods(string goods_id)
        {
            // Related goods are looked up with the session's MerId rather than the customer group.
            DataTable dt = bll.GetRelatedGoodsList(goods_id,SessionHelper.oper_id,SessionHelper.MerId);

            Sing("datas", dt);
        }

    }
}
