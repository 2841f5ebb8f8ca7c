/*
 * Builds and runs SQL Server queries for the mall side of a B2B system: home and category lists,
 * name searches, detail and price lookups, toggling favourites, recently ordered goods and related
 * goods. Every query goes through the injected DBContext. Text arguments are embedded as literals
 * after SafeSql doubles their single quotes. Most list methods first call Item_Group to get a
 * WHERE fragment that narrows goods to a customer's item list or to its group's classes, and
 * splice it into their own query. Paged lists number rows with ROW_NUMBER in SQL and run a second
 * count query for the total. Price-range requests instead load every match and filter and page it
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Api.Model.b2b;
using Db;
using Api.Helper;
using Api.Helper.Exceptions;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Holds no state besides the database context, so the caller decides how long an instance
    /// lives.
    /// </summary>
    public class GoodsService
    {
        /// <summary>
        /// Shared by every method; each call runs one or more separate statements on it, with no
        /// transaction across them.
        /// </summary>
        private readonly DBContext Db;
        public GoodsService(DBContext _Db)
        {
            // The context is stored as given, and no method checks it for null.
            Db = _Db;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a '...' literal without ending
        /// it. For example, O'Neil becomes O''Neil. Null passes through as null, which concatenates
        /// as an empty string.
        /// </summary>
        private static string SafeSql(string value)
        {
            // Only quotes are changed; percent and underscore keep their LIKE meaning wherever the
            // result is used inside a LIKE pattern.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 首页商品列表
        /// </summary>
        /// <param name="theme"></param>
        /// <param name="oper_id"></param>
        /// <param name="supcust_group"></param>
        /// <param name="supcust_no">门店编码</param>
        /// <returns></returns>
        public DataTable GetIndexGoods(string theme, string oper_id, string supcust_group, string supcust_no)
        {
            // Item_Group runs its own lookup query before the main one. Its fragment is appended
            // to the outer WHERE here, so its cls_id and a.goods_id refer to the goods row.
            string supcust_sql = Item_Group(supcust_group, supcust_no);
            // The themes column is prefixed with a comma, so '%,5,%' matches any stored code that
            // is followed by a comma. For example, themes "5,7," becomes ",5,7," and matches
            // themes 5 and 7. oper_id serves both as cus_no for favourites and as open_id for the
            // cart; is_collect falls back to '0' and qty to 0 when there is no matching row.
            string sql = @"select a.goods_id, a.cls_id, a.goods_name, a.barcode, a.goods_size, isnull(a.product_area, '') product_area, a.unit_no, isnull(a.item_pack, 0) item_pack
                            , a.small_img_url, isnull(d.is_collect, '0') is_collect, isnull(e.qty, 0) qty, a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id) as price
                            , (case when isnull(a.small_img_url, '') = '' then '' else '" + Appsetting.B2B_Imgsvr + @"' + a.small_img_url end) as small_img_full_url
                            from goods a with(nolock) 
                            left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '" + SafeSql(oper_id) + @"') d on d.goods_id = a.goods_id
                            left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(oper_id) + @"' group by goods_id) e on e.goods_id = a.goods_id
                            where ',' + a.themes like '%," + SafeSql(theme) + @",%' and a.status = '1' and isnull(a.is_show_mall, '0') = '1' " + supcust_sql + @" 
                            order by a.goods_id";
            // Returns every match unpaged, ordered by goods_id.
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 分类商品列表
        /// </summary>
        /// <param name="cls_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="oper_id"></param>
        /// <param name="supcust_group"></param>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        public DataTable GetClsGoods(string cls_no, string theme, string low_price, string up_price, int page_no, int page_size, out int total,
                                    string oper_id, string supcust_group, string supcust_no, string cus_level)
        {
            // Set first because it is an out parameter; it stays 0 if the count query returns no
            // row.
            total = 0;
            string temp_sql = "";
            // The theme list is turned into OR-ed conditions: "2" means goods the user has
            // ordered, "3" means goods the user has collected, and any other code is a match on
            // the themes column.
            if (theme.Length > 0)
            {
                // Both the ASCII comma and the full-width comma separate codes. Empty pieces, such
                // as from a trailing comma, are kept here and produce a pattern containing ",,".
                var arr = theme.Split(new char[] { ',', '，' }).ToList();
                // Split returns at least one element, so this branch runs whenever theme is
                // non-empty.
                if (arr.Any())
                {
                    var i = 0;
                    arr.ForEach(x =>
                    {
                        // The counter is compared with the list size so that " or " goes between
                        // clauses but not after the last. For example, "1,2" gives the theme-1
                        // match, then " or ", then the order-history clause.
                        i++;
                        if (x == "2")
                        {
                            temp_sql += "a.goods_id in (select distinct i.goods_id from tr_order_item i with(nolock) inner join tr_order o with(nolock) on o.ord_id = i.ord_id where o.cus_no = '" + SafeSql(oper_id) + "')";
                        }
                        else if (x == "3")
                        {
                            temp_sql += "a.goods_id in (select goods_id from tr_collect with(nolock) where cus_no='" + SafeSql(oper_id) + "')";
                        }
                        else
                        {
                            temp_sql += "','+a.themes like '%," + SafeSql(x) + ",%'";
                        }
                        // i has already been incremented, so it equals arr.Count only on the last
                        // element.
                        if (i != arr.Count)
                        {
                            temp_sql += " or ";
                        }
                    });
                    // The clauses are wrapped in parentheses so that the OR does not bind with the
                    // ANDs around it in the final WHERE.
                    temp_sql = " and (" + temp_sql + ") ";
                }
            }
            // Here the fragment ends up inside the goods_cls subquery, next to the class-number
            // prefix filter.
            string supcust_sql = Item_Group(supcust_group, supcust_no);
            // A price range is in force when either bound is a positive number. In that case SQL
            // cannot page, because the price comes from a function that can only be compared after
            // loading.
            if ((low_price != "" && low_price.ToDecimal() > decimal.Zero) || (up_price != "" && up_price.ToDecimal() > decimal.Zero))
            {
                // Has the same shape as the paged query below but has no row numbers, so every
                // matching goods row is loaded. The cls_no LIKE pattern with a trailing % selects
                // the class and all classes whose number begins with it.
                string sql = @" select a.goods_id, a.cls_id, a.goods_name, a.barcode, a.goods_size, isnull(a.product_area, '') product_area, a.unit_no, isnull(a.item_pack, 0) item_pack
                             , a.small_img_url, isnull(d.is_collect, '0') is_collect, isnull(e.qty, 0) qty, a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id) as price
					         , (case when isnull(a.small_img_url, '') = '' then '' else '" + Appsetting.B2B_Imgsvr + @"' + a.small_img_url end) as small_img_full_url
                             from goods a with(nolock) 
                             left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '" + SafeSql(oper_id) + @"') d on d.goods_id = a.goods_id
                             left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(oper_id) + @"' group by goods_id) e on e.goods_id = a.goods_id
                             where a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '" + SafeSql(cls_no) + @"%' " + supcust_sql + @")
                             and a.status = '1' and isnull(a.is_show_mall, '0') = '1' " + temp_sql + @"
                             order by a.goods_id";
                // Loads all matches in goods_id order before the price filter is applied.
                var dt = Db.ExecuteToTable(sql);
                var low_val = low_price.ToDecimal();
                // An upper bound of zero means no upper limit, as the filter below shows.
                var up_val = up_price.ToDecimal();
                // Clone copies only the columns, so rows that pass the filter can be added without
                // touching dt.
                DataTable dt_item = dt.Clone();
                foreach (DataRow item in dt.Rows)
                {
                    var price_str = item["price"]?.ToString();
                    // Rows with no price are dropped rather than treated as zero.
                    if (!string.IsNullOrWhiteSpace(price_str))
                    {
                        var price_val = price_str.ToDecimal();
                        // For example, with low 5 and up 0, prices of 5 and above pass; with low 0
                        // and up 20, only prices up to 20 pass.
                        if (price_val >= low_val && (up_val == decimal.Zero || price_val <= up_val)) dt_item.Rows.Add(item.ItemArray);
                    }
                }

                // The total counts filtered rows before the page is cut, so it matches what a full
                // result would hold.
                total = dt_item.Rows.Count;
                // Only the requested page is returned, as in the query without a price range.
                for (int i = total - 1; i >= 0; i--)
                    if (i < (page_no - 1) * page_size || i >= page_no * page_size) dt_item.Rows.RemoveAt(i);
                return dt_item;
            }
            else
            {
                // The inner query is numbered by goods_id, and the outer WHERE keeps a one-based
                // window. Page 2 of size 10 gives rowid > 10 and <= 20, so rows 11 to 20 are
                // returned. Values are passed as format arguments, so their braces are not read as
                // placeholders.
                string sql = string.Format(@"SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                            from (select a.goods_id
                                 , a.cls_id
                                 , a.goods_name
                                 , a.barcode
                                 , a.goods_size
                                 , isnull(a.product_area, '')                                product_area
                                 , a.unit_no
                                 , isnull(a.item_pack, 0)                                    item_pack
                                 , a.small_img_url
                                 , isnull(d.is_collect, '0')                                 is_collect
                                 , isnull(e.qty, 0)                                          qty
								 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('{0}',a.goods_id)   as price 
                                 , (case when isnull(a.small_img_url, '') = '' then '' else '{1}' + a.small_img_url end) as small_img_full_url
                                from goods a with(nolock) 
                                left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '{2}') d on d.goods_id = a.goods_id
                                left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '{3}' group by goods_id) e on e.goods_id = a.goods_id
                                where a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '{4}%' {5})
                                and a.status = '1' and isnull(a.is_show_mall, '0') = '1' {6}) as m
                            where 1 = 1) t
                        WHERE t.rowid > {7} AND t.rowid <= {8}", SafeSql(supcust_no), Appsetting.B2B_Imgsvr, SafeSql(oper_id), SafeSql(oper_id), SafeSql(cls_no), supcust_sql, temp_sql, (page_no - 1) * page_size, page_no * page_size);
                // The returned page carries an extra rowid column ahead of the goods columns.
                var dt = Db.ExecuteToTable(sql);
                // Repeats the class, group, status, visibility and theme filters without the joins
                // and the paging, so that the total covers every page.
                var totalSql = @"select count(*) as total_count from goods a with(nolock) where a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' 
                              and cls_no like '" + SafeSql(cls_no) + "%' " + supcust_sql + ") and a.status = '1' and isnull(a.is_show_mall, '0') = '1' " + temp_sql;
                var dtt = Db.ExecuteToTable(totalSql);
                if (dtt.Rows.Count > 0)
                {
                    // The single count row gives the total for the out parameter.
                    total = dtt.Rows[0]["total_count"].ToInt();
                }
                return dt;
            }
        }

        /// <summary>
        /// 商品搜索列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="cls_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="oper_id"></param>
        /// <param name="supcust_group"></param>
        /// <returns></returns>
        public DataTable GetGoodsListByName(string keyword, string cls_no, int page_no, int page_size, out int total,
                                            string oper_id, string supcust_group, string supcust_no)
        {
            // Stays 0 if the count query gives no row.
            total = 0;
            string supcust_sql = Item_Group(supcust_group, supcust_no);

            // A goods name must contain the keyword anywhere, within the class prefix and the
            // group fragment. An empty keyword gives LIKE '%%', which matches every non-null name.
            // Placeholders {6} to {8} are not in argument order: {8} is the keyword and {6} and
            // {7} are the page bounds.
            string sql = string.Format(@"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                  from (select a.goods_id
                             , a.cls_id
                             , a.goods_name
                             , a.barcode
                             , a.goods_size
                             , isnull(a.product_area, '')                                product_area
                             , a.unit_no
                             , isnull(a.item_pack, 0)                                    item_pack
                             , a.small_img_url
                             , isnull(d.is_collect, '0')                                 is_collect
                             , isnull(e.qty, 0)                                          qty
							 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('{0}',a.goods_id)   as price 
                             , (case when isnull(a.small_img_url, '') = '' then '' else '{1}' + a.small_img_url end) as small_img_full_url
                        from goods a with(nolock) 
                        left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '{2}') d on d.goods_id = a.goods_id
                        left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '{3}' group by goods_id) e on e.goods_id = a.goods_id
                        where a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '{4}%' {5})
                        and a.status = '1' and a.goods_name like '%{8}%' and isnull(a.is_show_mall, '0') = '1') as m
                  where 1 = 1) t
            WHERE t.rowid > {6} AND t.rowid <= {7}", SafeSql(supcust_no), Appsetting.B2B_Imgsvr, SafeSql(oper_id), SafeSql(oper_id), SafeSql(cls_no), supcust_sql, (page_no - 1) * page_size, page_no * page_size, SafeSql(keyword));
            // The result includes the rowid column from the paging wrapper.
            var dt = Db.ExecuteToTable(sql);

            // The count repeats the same filters, including the keyword, so that the total agrees
            // with the paged list.
            var totalSql = @"select count(*) as total_count from goods a with(nolock) 
            where a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall,'0')='1' and cls_no like '" + SafeSql(cls_no) + @"%' " + supcust_sql + @")
            and a.status = '1' and a.goods_name like '%" + SafeSql(keyword) + @"%' and isnull(a.is_show_mall,'0')='1' ";
            var dtt = Db.ExecuteToTable(totalSql);
            if (dtt.Rows.Count > 0)
            {
                // ValueHelper.FirstOrDefault reads total_count from the first row.
                total = ValueHelper.FirstOrDefault(dtt, "total_count").ToInt();
            }
            return dt;
        }

        /// <summary>
        /// 首页搜索商品
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="cls_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="oper_id"></param>
        /// <param name="supcust_group"></param>
        /// <returns></returns>
        public DataTable SearchGoodsListByName(string keyword, string cls_no, int page_no, int page_size, out int total,
                                            string oper_id, string supcust_group, string supcust_no)
        {
            // Stays 0 if the count query gives no row.
            total = 0;
            // The lookup that returns the customer item or group fragment runs before each search.
            string supcust_sql = Item_Group(supcust_group, supcust_no);

            // A lighter search with no favourite, cart or image columns. unit_no is selected as
            // org_unit_no so that a separate text column named unit_no can be filled in below.
            string sql =
                string.Format(@"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                  from (select a.goods_id, a.cls_id, a.goods_name, a.barcode, a.goods_size, a.unit_no as org_unit_no, a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('{0}',a.goods_id)   as price 
                        from goods a with(nolock) 
                        where a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '{1}%' {2})
                        and a.status = '1' and a.goods_name like '%{3}%' and isnull(a.is_show_mall, '0') = '1') as m
                  where 1 = 1) t
            WHERE t.rowid > {4} AND t.rowid <= {5}", SafeSql(supcust_no), SafeSql(cls_no), supcust_sql, SafeSql(keyword), (page_no - 1) * page_size, page_no * page_size);
            // Each row holds the raw unit and price, ready for per-row conversion.
            var dt = Db.ExecuteToTable(sql);

            // Adds a string column to hold the unit that the caller sees.
            if (!dt.Columns.Contains("unit_no")) dt.Columns.Add("unit_no");

            foreach (DataRow row in dt.Rows)
            {
                // By default the shown unit is the stored one.
                row["unit_no"] = row["org_unit_no"].ToString();
                // Goods sold by the kilogram are shown per gram, and the comparison ignores case.
                if (row["org_unit_no"].ToString().ToUpper() == "KG")
                {
                    row["unit_no"] = "g";
                    // The price is treated as a comma-separated list, and each entry is divided by
                    // 1000 with four decimals. For example, "12.5" becomes "0.0125", and "20,18"
                    // becomes "0.0200,0.0180".
                    var tmp_price = row["price"].ToString().Split(',');
                    var new_price = "";
                    for (var i = 0; i < tmp_price.Length; i++)
                    {
                        new_price = new_price + (tmp_price[i].ToDecimal() / 1000).ToString("F4") + ",";
                    }
                    // Removes the trailing comma added after the last entry.
                    if (new_price.Length > 0) new_price = new_price.Substring(0, new_price.Length - 1);
                    row["price"] = new_price;
                }
            }

            // Counts with the same class, group, status, keyword and visibility filters as the
            // page query.
            var totalSql = @"select count(*) as total_count
            from goods a with(nolock) 
            where a.cls_id in
                  (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' and cls_no like '" + SafeSql(cls_no) + @"%' " +
                           supcust_sql + @")
              and a.status = '1'
              and a.goods_name like '%" + SafeSql(keyword) + @"%'
              and isnull(a.is_show_mall, '0') = '1' ";
            // Runs after the unit conversion; the count query is unaffected by it.
            var dtt = Db.ExecuteToTable(totalSql);
            if (dtt.Rows.Count > 0)
            {
                // The total stays independent of page_no and page_size.
                total = ValueHelper.FirstOrDefault(dtt, "total_count").ToInt();
            }
            return dt;
        }

        /// <summary>
        /// 搜索商品列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="cls_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="oper_id"></param>
        /// <param name="supcust_group"></param>
        /// <param name="cus_level">用户等级</param>
        /// <returns></returns>
        public DataTable GetGoodsListByName2(string keyword, string theme, string low_price, string up_price,
                                            int page_no, int page_size, out int total, string oper_id, string supcust_group, string cus_level, string supcust_no)
        {
            // Stays 0 in the SQL-paged branch if the count query gives no row.
            total = 0;
            string temp_sql = "";
            // Works like GetClsGoods, but skips empty codes and joins the collected clauses with "
            // or " afterwards.
            if (theme.Length > 0)
            {
                // Splits on both the ASCII and the full-width comma.
                string[] theme_arr = theme.Split(new char[] { ',', '，' });
                List<string> tmp_arr = new List<string>();
                for (int i = 0; i < theme_arr.Length; i++)
                {
                    // Empty pieces, from doubled or trailing commas, add no clause.
                    if (theme_arr[i] != "")
                    {
                        if (theme_arr[i] == "2")
                        {
                            // Theme "2" limits results to goods found in any order placed by this
                            // customer.
                            tmp_arr.Add("a.goods_id in (select distinct i.goods_id from tr_order_item i with(nolock) inner join tr_order o with(nolock) on o.ord_id=i.ord_id where o.cus_no='" + SafeSql(oper_id) + "')");
                        }
                        else if (theme_arr[i] == "3")
                        {
                            // Theme "3" limits results to goods in this customer's favourites.
                            tmp_arr.Add("a.goods_id in (select goods_id from tr_collect with(nolock) where cus_no='" + SafeSql(oper_id) + "')");
                        }
                        else
                        {
                            // Any other code must appear, followed by a comma, in the
                            // comma-prefixed themes column.
                            tmp_arr.Add("','+a.themes like '%," + SafeSql(theme_arr[i]) + ",%'");
                        }
                    }
                }
                if (tmp_arr.Count > 0)
                {
                    for (int i = 0; i < tmp_arr.Count; i++)
                    {
                        // For example, the list ["A","B"] gives "A or B", with no separator after
                        // the last clause.
                        if (i == tmp_arr.Count - 1)
                        {
                            temp_sql += tmp_arr[i];
                        }
                        else
                        {
                            temp_sql += tmp_arr[i] + " or ";
                        }
                    }
                }
            }
            // The parentheses and leading AND are added only when at least one clause was built. A
            // theme made only of commas therefore adds no filter at all.
            if (temp_sql != "")
            {
                temp_sql = " and (" + temp_sql + ") ";
            }
            string supcust_sql = Item_Group(supcust_group, supcust_no);
            // A positive lower or upper bound switches to loading every match and filtering by
            // price in memory.
            if ((low_price != "" && low_price.ToDecimal() > decimal.Zero) || up_price != "" && up_price.ToDecimal() > decimal.Zero)
            {
                // An empty keyword turns the first condition into '' = '', which is true, so every
                // name matches. Unlike the category list, this query applies no class-number
                // prefix: only class visibility and the group fragment limit the classes.
                string sql = @"select a.goods_id
                     , a.cls_id
                     , a.goods_name
                     , a.barcode
                     , a.goods_size
                     , isnull(a.product_area, '')                                                                               product_area
                     , a.unit_no
                     , isnull(a.item_pack, 0)                                                                                   item_pack
                     , a.small_img_url
                     , isnull(d.is_collect, '0')                                                                                is_collect
                     , isnull(e.qty, 0)                                                                                         qty
					 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id)   as price 
                     , (case when isnull(a.small_img_url, '') = '' then '' else '" + Appsetting.B2B_Imgsvr + @"' + a.small_img_url end)  as small_img_full_url
                    from goods a with(nolock) 
                    left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '" + SafeSql(oper_id) + @"') d on d.goods_id = a.goods_id
                    left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(oper_id) + @"' group by goods_id) e on e.goods_id = a.goods_id
                    where ('" + SafeSql(keyword) + @"' = '' or a.goods_name like '%" + SafeSql(keyword) + @"%')
                    and a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' " + supcust_sql + @")
                    and a.status = '1'
                    and isnull(a.is_show_mall, '0') = '1' " + temp_sql + @"
                    order by a.goods_id";
                // Every match, unpaged, ordered by goods_id.
                var dt = Db.ExecuteToTable(sql);
                var low_val = low_price.ToDecimal();
                var up_val = up_price.ToDecimal();
                // Copies the schema only, as the target for rows that pass the filter.
                DataTable dt_item = dt.Clone();
                foreach (DataRow item in dt.Rows)
                {
                    if (item["price"] != null && item["price"].ToString() != "")
                    {
                        // The price cell is converted directly from the row value.
                        var price_val = item["price"].ToDecimal();
                        // An upper bound of zero leaves the range open above; both bounds are
                        // inclusive.
                        if (price_val >= low_val && (up_val == decimal.Zero || price_val <= up_val)) dt_item.Rows.Add(item.ItemArray);
                    }
                }

                // The total is taken before paging so that it counts every filtered row.
                total = dt_item.Rows.Count;
                // Only the requested page is returned, as in the query without a price range.
                for (int i = total - 1; i >= 0; i--)
                    if (i < (page_no - 1) * page_size || i >= page_no * page_size) dt_item.Rows.RemoveAt(i);
                return dt_item;
            }
            else
            {
                // Has the same filters as the branch above, numbered with ROW_NUMBER and cut to
                // the requested window in SQL. The keyword is passed twice, once for the empty
                // check and once for the LIKE pattern.
                string sql = string.Format(@"SELECT *
                FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                      from (select a.goods_id
                                 , a.cls_id
                                 , a.goods_name
                                 , a.barcode
                                 , a.goods_size
                                 , isnull(a.product_area, '')                                product_area
                                 , a.unit_no
                                 , isnull(a.item_pack, 0)                                    item_pack
                                 , a.small_img_url
                                 , isnull(d.is_collect, '0')                                 is_collect
                                 , isnull(e.qty, 0)                                          qty
								 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('{0}',a.goods_id)   as price 
                                 , (case when isnull(a.small_img_url, '') = '' then '' else '{1}' + a.small_img_url end) as small_img_full_url
                            from goods a with(nolock) 
                            left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '{2}') d on d.goods_id = a.goods_id
                            left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '{3}' group by goods_id) e on e.goods_id = a.goods_id
                            where ('{4}' = '' or a.goods_name like '%{5}%')
                              and a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' {6})
                              and a.status = '1'
                              and isnull(a.is_show_mall, '0') = '1' {7}) as m
                      where 1 = 1) t
                WHERE t.rowid > {8} AND t.rowid <= {9}", SafeSql(supcust_no), Appsetting.B2B_Imgsvr, SafeSql(oper_id), SafeSql(oper_id), SafeSql(keyword), SafeSql(keyword), supcust_sql, temp_sql, (page_no - 1) * page_size, page_no * page_size);
                // The returned page carries a leading rowid column.
                var dt = Db.ExecuteToTable(sql);

                // Counts with the keyword, class, group, status, visibility and theme filters, so
                // that the total reflects all pages.
                var totalSql = @"select count(*) total_count
                from goods a
                where ('" + SafeSql(keyword) + @"' = '' or a.goods_name like '%" + SafeSql(keyword) + @"%')
                  and a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' " + supcust_sql + @")
                  and a.status = '1'
                  and isnull(a.is_show_mall, '0') = '1' " + temp_sql;
                var dtt = Db.ExecuteToTable(totalSql);
                if (dtt.Rows.Count > 0)
                {
                    // The single count row gives the total for the out parameter.
                    total = dtt.Rows[0]["total_count"].ToInt();
                }
                return dt;
            }
        }

        /// <summary>
        /// 商品详情
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public goods GetGoodsDetail(string goods_id, string oper_id, string supcust_no)
        {
            // stock_qty is a constant 0 in this result. sale_price appears both in a.* and again
            // explicitly, next to the customer price from the function.
            string sql = @"select a.*, isnull(d.is_collect, '0') is_collect, isnull(e.qty, 0) qty, 0 as stock_qty, a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"', a.goods_id) as price 
                            from goods a
                            left join (select goods_id, '1' as is_collect from tr_collect with(nolock) where cus_no = '" + SafeSql(oper_id) + @"') d on d.goods_id = a.goods_id
                            left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(oper_id) + @"' group by goods_id) e on e.goods_id = a.goods_id
                            where a.goods_id = '" + SafeSql(goods_id) + @"'";
            // The first row, if any, is mapped onto the goods model.
            var item = Db.ExecuteToModel<goods>(sql);
            if (item == null)
            {
                // A missing goods row ends the call with an exception instead of returning null.
                throw new RenritroException("商品不存在！");
            }
            return item;
        }

        /// <summary>
        /// 商品价格
        /// </summary>
        /// <param name="goods_id"></param>
        /// <returns></returns>
        public goods_std GetGoodsPrice(string goods_id, string oper_id, string supcust_no)
        {
            // Reads the customer-specific price for one goods row; oper_id takes no part in the
            // query.
            string sql = @"select goods_id,unit_no,dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"', goods_id) as price from goods with(nolock) where goods_id = '" + SafeSql(goods_id) + @"' ";
            var dt = Db.ExecuteToTable(sql);
            // No goods row means an exception, not an empty result.
            if (dt.Rows.Count == 0)
            {
                throw new RenritroException("该商品已经断货！");
            }

            // goods_id is echoed from the argument, and prices takes the price column of the first
            // row.
            return new goods_std()
            {
                goods_id = goods_id,
                prices = ValueHelper.FirstOrDefault(dt, "price")
            };
        }

        /// <summary>
        /// 商品收藏
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="open_id"></param>
        /// <returns></returns>
        public string AddCollect(string goods_id, string open_id, string cus_no)
        {
            // Finds a favourite matching either identity, the open_id or the cus_no, for this
            // goods.
            string sql = @"select 1 from tr_collect with(nolock) where (open_id='" + SafeSql(open_id) + @"' or cus_no='" + SafeSql(cus_no) + @"') and goods_id='" + SafeSql(goods_id) + @"' ";
            var dt = Db.ExecuteToTable(sql);
            // The method is a toggle: an existing favourite is removed and "0" is returned,
            // otherwise one is added and "1" is returned.
            if (dt != null && dt.Rows.Count > 0)
            {
                // Deletes every row matching either identity for this goods, which can be more
                // than one row.
                sql = @"delete from tr_collect where (open_id='" + SafeSql(open_id) + @"' or cus_no='" + SafeSql(cus_no) + @"') and goods_id='" + SafeSql(goods_id) + @"' ";
                Db.ExecuteScalar(sql);
                return "0";
            }
            else
            {
                // Stores both identities, with the current server time as create_time.
                sql = @"insert into tr_collect(open_id,goods_id,create_time,cus_no) values('" + SafeSql(open_id) + @"','" + SafeSql(goods_id) + @"',getdate(),'" + SafeSql(cus_no) + @"') ";
                Db.ExecuteScalar(sql);
                return "1";
            }
        }

        /// <summary>
        /// 删除商品收藏
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="cus_no"></param>
        /// <returns></returns>
        public void DelCollect(string goods_id, string cus_no)
        {
            // Only the cus_no identity is matched here, unlike AddCollect, which also matches
            // open_id.
            string sql = @"delete from tr_collect where cus_no='" + SafeSql(cus_no) + @"' and goods_id='" + SafeSql(goods_id) + @"' ";
            Db.ExecuteScalar(sql);
        }

        /// <summary>
        /// 获取收藏商品列表
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_group"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetMyCollectGoods(string supcust_no, string supcust_group, string oper_id)
        {
            // Lists collected goods that are active and visible in visible classes. Item_Group is
            // not called, so the list is not narrowed by the customer's item list or group.
            // oper_id is used as cus_no for favourites and as open_id for cart quantities.
            string sql = @"select a.goods_id
                 , a.cls_id
                 , a.goods_name
                 , a.barcode
                 , a.goods_size
                 , isnull(a.product_area, '')                                                                         product_area
                 , a.unit_no
                 , isnull(a.item_pack, 0)                                                                             item_pack
                 , a.small_img_url
                 , isnull(e.qty, 0)                                                                                   qty
                 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"', a.goods_id)                                           as price
                 , (case when isnull(a.small_img_url, '') = '' then '' else '" + Appsetting.B2B_Imgsvr + @"' + a.small_img_url end) as small_img_full_url
                 from goods a with(nolock) 
                 left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(oper_id) + @"' group by goods_id) e on e.goods_id = a.goods_id
                 where a.goods_id in (select goods_id from tr_collect with(nolock) where cus_no = '" + SafeSql(oper_id) + @"')
                 and a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1')
                 and a.status = '1' and isnull(a.is_show_mall, '0') = '1'
                 order by a.goods_id";
            // Returns the full list unpaged, ordered by goods_id.
            return Db.ExecuteToTable(sql);
        }

        /// <summary>
        /// 我的收藏分类
        /// </summary>
        /// <param name="cls_no"></param>
        /// <param name="cus_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="supcust_group"></param>
        /// <param name="supcust_no"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetMyCollectClsGoods(string cls_no, string cus_no, int page_no, int page_size, out int total,
                                        string supcust_group, string supcust_no, string oper_id)
        {
            // Stays 0 if the count query returns nothing.
            total = 0;
            string supcust_sql = Item_Group(supcust_group, supcust_no);
            // cus_no drives both the favourites filter and the cart quantity join. The page window
            // is appended as numbers: page 3 of size 10 keeps rowid 21 to 30.
            string sql = @"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                  from (select a.goods_id
                             , a.cls_id
                             , a.goods_name
                             , a.barcode
                             , a.goods_size
                             , isnull(a.product_area, '')                                 product_area
                             , a.unit_no
                             , isnull(a.item_pack, 0)                                     item_pack
                             , a.small_img_url
                             , isnull(e.qty, 0)                                           qty
							 , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id)   as price
                             , (case when isnull(a.small_img_url, '') = '' then '' else '" + Appsetting.B2B_Imgsvr + @"' + a.small_img_url end) as small_img_full_url
                        from goods a with(nolock) 
                        left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '" + SafeSql(cus_no) + @"' group by goods_id) e on e.goods_id = a.goods_id
                        where a.goods_id in (select goods_id from tr_collect with(nolock) where cus_no = '" + SafeSql(cus_no) + @"')
                        and a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '" + SafeSql(cls_no) + @"%' " + supcust_sql + @")
                        and a.status = '1' and isnull(a.is_show_mall, '0') = '1') as m
                  where 1 = 1) t 
            WHERE t.rowid > " + ((page_no - 1) * page_size).ToString() + " AND t.rowid <= " + (page_no * page_size).ToString();
            // The page includes a rowid column from the numbering wrapper.
            var dt = Db.ExecuteToTable(sql);

            // Uses the same favourites, class-prefix, group and visibility filters as the page
            // query, without the paging.
            var totalSql = @"select count(*) total_count
            from goods a with(nolock) 
            where a.goods_id in (select goods_id from tr_collect with(nolock) where cus_no = '" + SafeSql(cus_no) + @"')
            and a.cls_id in (select cls_id from goods_cls where isnull(is_show_mall, '0') = '1' and cls_no like '" + SafeSql(cls_no) + @"%' " + supcust_sql + @")
            and a.status = '1' and isnull(a.is_show_mall, '0') = '1'";
            var dtt = Db.ExecuteToTable(totalSql);
            // The total is read only when the count query gave a row.
            if (dtt.Any())
            {
                total = ValueHelper.FirstOrDefault(dtt, "total_count").ToInt();
            }

            return dt;
        }

        /// <summary>
        /// 我的最近分类
        /// </summary>
        /// <param name="cls_no"></param>
        /// <param name="cus_no"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <param name="supcust_group"></param>
        /// <param name="supcust_no"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetMyRecentlyClsGoods(string cls_no, string cus_no, int page_no, int page_size, out int total,
                                        string supcust_group, string supcust_no, string oper_id)
        {
            // Stays 0 if the count query returns nothing.
            total = 0;
            string supcust_sql = Item_Group(supcust_group, supcust_no);
            // Candidate goods are the distinct items of this customer's ten most recent orders by
            // create_time. They are then filtered by class prefix, group fragment, status and
            // visibility, and paged by goods_id.
            string sql = string.Format(@"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY goods_id) AS rowid, *
                  from (select a.goods_id
                             , a.cls_id
                             , a.goods_name
                             , a.barcode
                             , a.goods_size
                             , isnull(a.product_area, '')                                 product_area
                             , a.unit_no
                             , isnull(a.item_pack, 0)                                     item_pack
                             , a.small_img_url
                             , isnull(e.qty, 0)                                           qty
                             , a.sale_price, dbo.FUNC_GET_ITEM_SALE_PRICE('{0}',a.goods_id)   as price 
                             , (case when isnull(a.small_img_url, '') = '' then '' else '{1}' + a.small_img_url end) as small_img_full_url
                        from goods a with(nolock) 
                        left join (select goods_id, isnull(sum(qty), 0) qty from tr_shopcart with(nolock) where open_id = '{2}' group by goods_id) e on e.goods_id = a.goods_id
                        where a.goods_id in (select distinct goods_id from (select top 10 ord_id from tr_order with(nolock) where cus_no = '{3}' order by create_time desc) a inner join tr_order_item b with(nolock) on a.ord_id = b.ord_id)
                        and a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '{4}%' {5}) 
                        and a.status = '1' and isnull(a.is_show_mall,'0')='1') as m where 1=1) t 
                        WHERE t.rowid > {6} AND t.rowid <= {7}", SafeSql(supcust_no), Appsetting.B2B_Imgsvr, SafeSql(cus_no), SafeSql(cus_no), SafeSql(cls_no), supcust_sql, (page_no - 1) * page_size, page_no * page_size);
            // Returns one page, with rowid.
            var dt = Db.ExecuteToTable(sql);

            // Counts the same recent-order item set under the same filters, so that the total
            // covers every page.
            var totalSql = @"select count(*) total_count
                from goods a with(nolock) 
                where a.goods_id in (select distinct goods_id from (select top 10 ord_id from tr_order with(nolock) where cus_no = '" + SafeSql(cus_no) + @"' order by create_time desc) a
                                              inner join tr_order_item b with(nolock) on a.ord_id = b.ord_id)
                  and a.cls_id in (select cls_id from goods_cls with(nolock) where isnull(is_show_mall, '0') = '1' and cls_no like '" + SafeSql(cls_no) + @"%' " + supcust_sql + @")
                  and a.status = '1' and isnull(a.is_show_mall, '0') = '1'";
            var dtt = Db.ExecuteToTable(totalSql);
            if (dtt.Any())
            {
                // The total is read from the first count row.
                total = ValueHelper.FirstOrDefault(dtt, "total_count").ToInt();
            }

            return dt;
        }

        /// <summary>
        /// Returns the goods' class id as text.
        /// </summary>
        public string GetGoodsClsId(string goods_id)
        {
            string sql = @"select cls_id from goods with(nolock) where goods_id='" + SafeSql(goods_id) + @"' ";
            // Gives an empty string when there is no such goods row or the value is null.
            return Db.ExecuteScalar(sql)?.ToString() ?? "";
        }

        /// <summary>
        /// 相关商品列表
        /// </summary>
        /// <param name="goods_id"></param>
        /// <param name="wx_open_id"></param>
        /// <returns></returns>
        public DataTable GetRelatedGoodsList(string goods_id, string wx_open_id, int MerId)
        {
            // Loads the goods row first to learn its group type and main item.
            string qry = "select * from goods with(nolock) where goods_id='" + SafeSql(goods_id) + "'";
            var goods = Db.ExecuteToModel<goods>(qry);
            if (goods != null)
            {
                // group_type decides the mode: "1" treats this goods as a group's main item, "2"
                // treats it as a member, and null, empty or "0" means no group.
                string group_type = goods.group_type;
                string group_main_item_no = (goods.group_main_item_no ?? "");
                if (group_type == null || group_type == "" || group_type == "0")
                {
                    // Goods without a group have no related items, so an empty table with no
                    // columns is returned.
                    return new DataTable();
                }
                if (group_type == "1")
                {
                    // Lists goods whose main item is this goods, other than itself. Goods already
                    // in this user's cart under the given MerId are left out.
                    string sql = string.Format(
                        @"select goods_id, goods_no, goods_name
                    from goods with(nolock) 
                    where group_main_item_no = '{0}'
                      and goods_id <> '{1}'
                      and goods_id not in (select goods_id from tr_shopcart where open_id = '{2}' and mc_id = '{3}') ",
                        SafeSql(goods_id), SafeSql(goods_id), SafeSql(wx_open_id), MerId);
                    return Db.ExecuteToTable(sql);
                }
                if (group_type == "2")
                {
                    // Lists the main item and its other members, other than this goods. The main
                    // item number is passed twice so that the main item itself also matches by
                    // goods_id. An empty main item number finds only goods with an empty main item
                    // number or goods_id.
                    string sql = string.Format(
                        @"select goods_id, goods_no, goods_name
                    from goods with(nolock) 
                    where (group_main_item_no = '{0}' or goods_id = '{1}')
                      and goods_id <> '{2}'
                      and goods_id not in (select goods_id from tr_shopcart where open_id = '{3}' and mc_id = '{4}') ",
                        SafeSql(group_main_item_no), SafeSql(group_main_item_no), SafeSql(goods_id), SafeSql(wx_open_id), MerId);
                    return Db.ExecuteToTable(sql);
                }
            }
            // Reached when the goods row is missing or its group_type is not "0", "1" or "2".
            return new DataTable();
        }

        /// <summary>
        /// Returns a SQL fragment, starting with "and", that callers splice into a WHERE clause.
        /// Every call costs one lookup query on bi_t_cust_item.
        /// </summary>
        public string Item_Group(string supcust_group, string supcust_no)
        {
            string check_cust_item_sql = "select top 1 item_no from bi_t_cust_item where cust_no = '" + SafeSql(supcust_no) + "' and display_flag = '1'";
            var check_cust_item_dt = Db.ExecuteToTable(check_cust_item_sql);
            // A customer with at least one displayed item in bi_t_cust_item is limited to exactly
            // those items, whatever its group.
            if (check_cust_item_dt.Any())
            {
                // The fragment refers to a.goods_id, so the query it is spliced into must have a
                // goods row aliased as a in scope.
                return "and exists(select 1 from bi_t_cust_item as ci where ci.cust_no = '" + SafeSql(supcust_no) + "' and ci.display_flag = '1' and a.goods_id = ci.item_no) ";
            }
            else
            {
                // Only when the customer has no item list, a group other than blank, "0" or "00"
                // limits goods by class.
                if (!string.IsNullOrWhiteSpace(supcust_group) && supcust_group != "0" && supcust_group != "00")
                {
                    // The first four characters of cls_id must be a class bound to the group. For
                    // example, cls_id "01020304" is checked as "0102". The unqualified cls_id
                    // resolves to whichever table is nearest where the fragment is placed.
                    return " and substring(cls_id,1,4) in(select item_clsno from yjh_t_bind_group_cls where SupCust_GroupNo='" + SafeSql(supcust_group) + "') ";
                }
                else
                {
                    // The empty fragment adds no filter, so all visible goods are eligible.
                    return "";
                }
            }
        }

        /// <summary>
        /// Picks one price from a comma-separated list by customer level, where level 1 means the
        /// first entry.
        /// </summary>
        public string GetPriceOne(string str, string cus_level)
        {
            var str_arr = str.Split(new char[] { ',', '，' });
            string price;
            // A level beyond the list falls back to the first entry. With "10,9,8", level 5 gives
            // "10".
            if (cus_level.ToInt() > str_arr.Length)
            {
                price = str_arr[0];
            }
            else
            {
                // Converts the level to a zero-based index: with "10,9,8", level 2 gives "9".
                var index = cus_level.ToInt() - 1;
                // Levels below 1 are clamped to the first entry, so level 0 gives "10".
                if (index < 0) index = 0;
                price = str_arr[index];
            }

            return price;
        }

        /// <summary>
        /// Resolves goods from the text in vop: VopHelper gives a number block and a name. The
        /// number goes to the out parameter qty, and the name is used for lookup.
        /// </summary>
        public DataTable VopGetItems(string vop, string supcust_no, out string qty)
        {
            var Vop = new Helper.Vop.VopHelper(vop);
            string numblock, name;
            Vop.GetNumberBlock(out numblock, out name);
            // qty is set before any query, so it is filled even when no goods match.
            qty = Vop.GetNumber(numblock);

            // First tries an exact match on the goods name.
            var sql = @"select a.goods_id, a.goods_name, a.unit_no, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id) as price 
                            from goods as a where a.goods_name = '" + SafeSql(name) + "'";
            var dt = Db.ExecuteToTable(sql);

            // An exact hit is returned without any fuzzy search.
            if (dt.Rows.Count > 0) return dt;
            else
            {
                string where = "";
                // A longer name is cut into consecutive two-character pieces, OR-ed as
                // contains-matches. A name of 4 characters gives pieces 1-2 and 3-4. With 5
                // characters the last character is left out, since i stops before name.Length - 1;
                // with 3 characters only the first two are used.
                if (name.Length > 2)
                {
                    for (int i = 0; i < name.Length - 1; i += 2)
                    {
                        // The first piece opens the parenthesis that the later closing step ends;
                        // later pieces join it with OR.
                        if (i == 0) where += " and ( a.goods_name like '%" + SafeSql(name.Substring(i, 2)) + "%'";
                        else where += " or a.goods_name like '%" + SafeSql(name.Substring(i, 2)) + "%'";
                    }
                }
                else
                {
                    // A short name is looked for as a whole.
                    where += " and ( a.goods_name like '%' + @name + '%'";
                }
                // where is non-empty on both branches above, so the closing parenthesis is always
                // added.
                if (!string.IsNullOrWhiteSpace(where))
                {
                    where += ")";
                }
                // where starts with "and", which attaches it to the 1 = 1 seed condition.
                var sql2 = @"select a.goods_id, a.goods_name, a.unit_no, dbo.FUNC_GET_ITEM_SALE_PRICE('" + SafeSql(supcust_no) + @"',a.goods_id) as price 
                                from goods as a where 1 = 1 " + where;
                // The @name parameter is bound for every query; only the short-name branch refers
                // to it.
                return Db.ExecuteToTable(sql2, new IDbDataParameter[] { new SqlParameter("@name", name) });
            }
        }
    }
}
