/*
 * Category endpoints for the mini-program, each a thin call into GoodsClsService. Most pass the
 * session's supcust_group or check a caller-supplied cus_no against oper_id.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;

namespace Api.SingOut.b2b.mina
{
    public class goods_cls : BaseService
    {
        private readonly GoodsClsService bll;

        public goods_cls()
        {
            bll = new GoodsClsService(GetDBContext());
        }

        /// <summary>
        /// 首页菜单显示的10个分类
        /// </summary>
        public void get_index_cls()
        {
            // Needs no login, so it takes nothing from _Oper.
            Sing("datas", bll.GetIndexCls());
        }

        /// <summary>
        /// 查询全部分类
        /// </summary>
        [MustLogin]
        public void get_all_cls()
        {
            // GetAllCls runs twice, first with true and then with false, and the two results go
            // out as datas and line.
            Sing("datas", bll.GetAllCls(true, _Oper.supcust_group));
            Sing("line", bll.GetAllCls(false, _Oper.supcust_group));
        }

        /// <summary>
        /// 选择子分类id
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_cls_no(string cls_parent_no)
        {
            // Child categories of cls_parent_no, selected using the caller's supcust_group.
            Sing("datas", bll.GetClsById(cls_parent_no, _Oper.supcust_group));
        }
        
        /// <summary>
        /// 我的收藏夹（分类）
        /// </summary>
        /// <param name="cus_no"></param>
        [MustLogin]
        [NotNull]
        public void get_collect_cls(string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            Sing("datas", bll.GetAllCollectCls(cus_no));
        }

        /// <summary>
        /// 最近购买（分类）
        /// </summary>
        [MustLogin]
        [NotNull]
        public void get_recently_cls(string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            // Unlike get_all_cls, the favourite and recent category lists take only the customer
            // id.
            Sing("datas", bll.GetRecentlyCls(cus_no));
        }

    }
}
