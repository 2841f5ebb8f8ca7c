/*
 * Reads goods categories from goods_cls for the mall pages. Each row holds id, number, name, icon
 * path, and the icon path prefixed with the configured image server. Category level follows cls_no
 * length: two characters for a top level and four for the classes beneath it. Lower-level queries
 * can be narrowed to the four-character classes bound to a customer group, and two queries keep
 * only classes tied to goods a customer collected or recently ordered. All queries read with
 * NOLOCK and return only rows shown in the mall and active.
 */
using Db;
using System.Data;
using System.Data.SqlClient;
using Api.Helper;

namespace Api.BLL.b2b
{
    public class GoodsClsService
    {
        private readonly DBContext Db;

        public GoodsClsService(DBContext _Db)
        {
            this.Db = _Db;
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? "");
        }

        /// <summary>
        /// 首页一级分类
        /// </summary>
        /// <returns></returns>
        public DataTable GetIndexCls()
        {
            // Top level means a two-character cls_no other than '00'.
            string _sql = @"select cls_id, cls_no, cls_name, icon_img_url, @imgsvr + icon_img_url as icon_img_full_url
                            from goods_cls with(nolock) 
                            where isnull(is_show_mall, '0') = '1' and len(cls_no) = 2 and cls_no <> '00' and status = '1'
                            order by cls_no";
            return Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@imgsvr", Appsetting.Imgsvr) });
        }

        /// <summary>
        /// 下级分类
        /// </summary>
        /// <returns></returns>
        public DataTable GetClsById(string cls_parent_no,string supcust_group)
        {
            string _m = "";
            // A blank group, "0" or "00" means no restriction; otherwise only classes whose first
            // four characters are bound to that group are returned.
            if (!string.IsNullOrWhiteSpace(supcust_group)
                && supcust_group != "0"
                && supcust_group != "00")
            {
                _m += " and substring(cls_no,1,4) in(select item_clsno from yjh_t_bind_group_cls where SupCust_GroupNo=@supcust_group) ";
            }

            string _sql = $@"select cls_id, cls_no, cls_name, icon_img_url, @imgsvr + icon_img_url as icon_img_full_url
                            from goods_cls with(nolock) 
                            where cls_no like @cls_parent_no + '%' and status = '1' and len(cls_no) = 4 and isnull(is_show_mall, '0') = '1' {_m}
                            order by cls_no";
            DataTable dt = Db.ExecuteToTable(_sql, new IDbDataParameter[]
            {
                Param("@imgsvr", Appsetting.Imgsvr),
                Param("@cls_parent_no", cls_parent_no),
                Param("@supcust_group", supcust_group)
            });
            return dt;
        }

        /// <summary>
        /// is_parent true returns the top-level classes and ignores supcust_group; false returns
        /// all four-character classes, with the optional group filter.
        /// </summary>
        public DataTable GetAllCls(bool is_parent,string supcust_group)
        {
            string _m = "";
            if (!string.IsNullOrWhiteSpace(supcust_group)
                && supcust_group != "0"
                && supcust_group != "00")
            {
                _m += " and substring(cls_no,1,4) in(select item_clsno from yjh_t_bind_group_cls where SupCust_GroupNo=@supcust_group) ";
            }
            string _sql = "select cls_id,cls_no,cls_name,icon_img_url,@imgsvr+icon_img_url as icon_img_full_url  ";
            if (is_parent)
            {
                _sql += "from goods_cls where isnull(is_show_mall,'0')='1' and len(cls_no)=2 and status='1' and cls_no<>'00' order by cls_no ";
            }
            else
            {
                _sql += $"from goods_cls with(nolock) where len(cls_no)=4 and isnull(is_show_mall,'0')='1' and status='1' {_m} order by cls_no ";
            }

            return Db.ExecuteToTable(_sql, new IDbDataParameter[]
            {
                Param("@imgsvr", Appsetting.Imgsvr),
                Param("@supcust_group", supcust_group)
            });
        }

        /// <summary>
        /// 收藏夹分类：含有收藏商品的分类
        /// </summary>
        /// <param name="cus_no"></param>
        /// <returns></returns>
        public DataTable GetAllCollectCls(string cus_no)
        {
            string _sql = @"select cls_id, cls_no, cls_name, icon_img_url, @imgsvr + icon_img_url as icon_img_full_url
                            from goods_cls with(nolock) 
                            where isnull(is_show_mall, '0') = '1' and status = '1'
                            and cls_id in (select distinct substring(cls_id, 1, 2) from goods with(nolock) where goods_id in (select goods_id from tr_collect where cus_no = @cus_no)) 
                            order by cls_no ";
            return Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@imgsvr", Appsetting.Imgsvr), Param("@cus_no", cus_no) });
        }
        /// <summary>
        /// 最近购买：含最近购买商品的分类
        /// </summary>
        /// <param name="cus_no"></param>
        /// <returns></returns>
        public DataTable GetRecentlyCls(string cus_no)
        {
            string _sql = @"select cls_id, cls_no, cls_name, icon_img_url, @imgsvr + icon_img_url as icon_img_full_url
                            from goods_cls with(nolock) 
                            where isnull(is_show_mall, '0') = '1' and status = '1'
                            and cls_id in (select distinct substring(cls_id, 1, 2) from goods with(nolock) 
                                           where goods_id in (select distinct goods_id from (select top 10 ord_id from tr_order with(nolock) where cus_no = @cus_no order by create_time desc) a inner join tr_order_item b with(nolock) on a.ord_id = b.ord_id))
                            order by cls_no ";
            return Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@imgsvr", Appsetting.Imgsvr), Param("@cus_no", cus_no) });
        }

    }
}
