/*
 * Category endpoints for the store front, read through GoodsClsService. They cover the home-page
 * entry categories, the category tree filtered by the session's customer group, and the customer's
 * favourite and recently viewed categories. Calls that take cus_no compare it with
 * SessionHelper.oper_id first.
 */
using Api.BLL.b2b;
using Api.Helper;
using System.Web;
using Api.Helper.Attributes;

namespace Api.SingOut.b2b.weixin
{
    public class goods_cls : BaseService
    {
        private readonly GoodsClsService bll;
        public goods_cls()
        {
            bll = new GoodsClsService(GetDBContext());
        }

        #region 公共无需校验登录接口

        /// <summary>
        /// 获取首页立即选购的入口
        /// </summary>
        public void get_index_cls()
        {
            // This is the only call in this class with no login attribute and no session input.
            Sing("datas", bll.GetIndexCls());
        }
        #endregion

        #region 需要强校验登录接口

        /// <summary>
        /// 获取所有分类（二级分类）
        /// </summary>
        [MustLogin]
        public void get_all_cls()
        {
            // GetAllCls is called twice with the same group, once with true for datas and once
            // with false for line, so one request runs two queries.
            Sing("datas", bll.GetAllCls(true, SessionHelper.supcust_group));
            Sing("line", bll.GetAllCls(false, SessionHelper.supcust_group));
        }

        /// <summary>
        /// 根据父分类获取分类（三级分类）
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cls_no(string cls_parent_no)
        {
            // Returns the children of cls_parent_no, limited by the session's supcust_group.
            Sing("datas", bll.GetClsById(cls_parent_no, SessionHelper.supcust_group));
        }

        #endregion

        #region 我的收藏

        /// <summary>
        /// 获取我所收藏分类列表
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_collect_cls(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetAllCollectCls(cus_no));
        }

        #endregion

        #region 足迹
        /// <summary>
        /// 获取我最近浏览的分类列表
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_recently_cls(string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetRecentlyCls(cus_no));
        }

        #endregion

    }

}
