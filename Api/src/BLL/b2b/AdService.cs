/*
 * Reads advertisements and the goods they promote. GetList returns the active ads of one type,
 * with each title image path prefixed by the configured image server. SelectById loads one ad and
 * then the goods whose numbers the ad stores as a delimited list. Every query runs through the
 * shared DBContext with parameters built by Param.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;
using Db.DbModels;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.b2b
{
    public class AdService
    {
        private readonly DBContext Db;
        public AdService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Wraps a value as a SQL Server parameter. Null becomes an empty string, so a missing
        /// argument is compared as '' rather than as database NULL.
        /// </summary>
        private static IDbDataParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? "");
        }

        public DataTable GetList(string ad_type)
        {
            // A row with no ad_type counts as type '0', so passing "0" also returns untyped ads.
            // Only rows with status '1' are listed, and title_img is joined to the image server
            // base inside SQL.
            string sql = @"select ad_id, ad_name, isnull(ad_text, '') ad_text, ('" + Appsetting.B2B_Imgsvr + @"' + title_img) as title_img
                            from ad
                            where status = '1'
                              and isnull(ad_type, '0') = @ad_type";
            var dt = Db.ExecuteToTable(sql, new[] { Param("@ad_type", ad_type) });

            return dt;
        }


        public ad SelectById(string ad_id, out List<goods> lst)
        {
            var sql = "select * from ad where ad_id = @ad_id";
            var ad = Db.ExecuteToModel<ad>(sql, new[] { Param("@ad_id", ad_id) });
            // An unknown id raises a RenritroException instead of returning null.
            if (ad == null)
            {
                throw new RenritroException("广告不存在！");
            }

            var goods_lst = new List<goods>();

            var goods_ids = "";
            var goods_params = new List<IDbDataParameter>();

            // Both the ASCII comma and the full-width comma separate goods numbers. A null or
            // empty list still splits into one empty element: "" gives [""], and that element
            // becomes a parameter with value ''.
            var goods_nos = (ad.goods_ids ?? "").Split(',', '，').ToList();
            if (goods_nos.Any())
            {
                goods_nos.ForEach(item =>
                {
                    // Each number gets its own numbered parameter. For "A1,B2" this builds
                    // @goods_no0 and @goods_no1, and goods_ids becomes "@goods_no0,@goods_no1,"
                    // before the trailing comma is cut off.
                    var name = "@goods_no" + goods_params.Count;
                    goods_params.Add(Param(name, item));
                    goods_ids = goods_ids + name + ",";
                });
                goods_ids = goods_ids.Substring(0, goods_ids.Length - 1);
            }

            if (!string.IsNullOrWhiteSpace(goods_ids))
            {
                // The left join yields one row per goods_std price. Grouping by goods_id with
                // min() collapses these into one row per product that carries its lowest price.
                string goodsSql = @"select min(a.goods_id)      as goods_id,
                                   min(a.goods_name)    as goods_name,
                                   min(a.small_img_url) as small_img_url,
                                   min(b.prices)        as price
                            from goods a
                                     left join goods_std b on a.goods_id = b.goods_id
                            where a.goods_no in (" + goods_ids + ")" + @"
                            group by a.goods_id";
                goods_lst = Db.ExecuteToList<goods>(goodsSql, goods_params.ToArray());
            }
            else
            {
                goods_lst = null;
            }

            // The goods list leaves through the out parameter, and the ad itself is the return
            // value.
            lst = goods_lst;
            return ad;
        }
    }
}
