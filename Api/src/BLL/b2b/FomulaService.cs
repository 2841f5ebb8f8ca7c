/*
 * Backs the recipe (formula) and menu-order screens with SQL Server reads and writes through one
 * shared DBContext. List queries page with ROW_NUMBER and fill total from a second count query
 * that repeats the same filters. The formula list also adds a text summary of each formula's
 * materials. Every write opens a transaction first, deletes detail rows before header rows, rolls
 * back and rethrows on any exception, and closes the connection in finally. New formulas get a
 * zero-padded max+1 number; new menu orders get a number from GetSheetNo, called inside the open
 * transaction so its counter update commits or rolls back with the order.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.b2b
{
    public class FomulaService
    {
        /// <summary>
        /// All queries and transactions go through this one context; every write method calls
        /// CloseConn on it before returning, on success or failure.
        /// </summary>
        private readonly DBContext Db;

        public FomulaService(DBContext _Db)
        {
            this.Db = _Db;
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? "");
        }

        /// <summary>
        /// Returns one page of visible formulas, newest oper_date first, and sets total to the
        /// count of every match. A row qualifies when oper_id owns it, or when it has no owner and
        /// is not marked private.
        /// </summary>
        public DataTable GetFormulaList(string keyword, int page_no, int page_size,out int total,string oper_id)
        {
            total = 0;
            // Page bounds are computed in C# from the two ints: page_no 2 with page_size 20 keeps
            // rowid 21 through 40, and a page_no of 0 or below yields an empty page.
            string _s = $@"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY oper_date desc) AS rowid, *
                  from bi_t_formula_main
                  where (supcust_no = @oper_id or (isnull(supcust_no, '') = '' and isnull(is_private, '0') = '0'))
                    and display_flag = '1'
                    and (formula_no like @keyword + '%' or formula_name like @keyword + '%')) t
            WHERE t.rowid > {(page_no - 1) * page_size} AND t.rowid <= {page_no * page_size}";
            DataTable dt=Db.ExecuteToTable(_s, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@keyword", keyword) });
            //添加原料名称
            dt.Columns.Add("material_name");
            // Runs one detail query per row on the page to build that row's material_name.
            foreach(DataRow dr in dt.Rows)
            {
                string _ss = @"select a.qty, a.unit_no, b.item_name
                from bi_t_formula_detail a
                         left join bi_t_item_info b on a.item_no = b.item_no
                where a.formula_no = @formula_no
                order by flow_id ";
                DataTable _dt=Db.ExecuteToTable(_ss, new IDbDataParameter[] { Param("@formula_no", dr["formula_no"].ToString()) });
                string _m = "";
                foreach (DataRow _dr in _dt.Rows)
                {
                    // Each material becomes name + quantity rounded to a whole number + unit +
                    // ';', e.g. item "Flour", qty 500.4, unit "G" gives "Flour500G;"; when the
                    // left join finds no item, the name part is empty.
                    _m += _dr["item_name"].ToString() + Conv.ToDecimal(_dr["qty"]).ToString("F0") + _dr["unit_no"].ToString() + ";";
                }
                dr["material_name"] = _m;
            }

            // Same WHERE clause as the page query but without the rowid window, so total counts
            // all matches; the two filters have to be changed together.
            string _sr = @"select count(*) as total_count
            from bi_t_formula_main
            where (supcust_no = @oper_id or (isnull(supcust_no, '') = '' and isnull(is_private, '0') = '0'))
              and display_flag = '1'
              and (formula_no like @keyword + '%' or formula_name like @keyword + '%');";
            DataTable dt2= Db.ExecuteToTable(_sr, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@keyword", keyword) });
            // total stays 0 if the count query returns no row.
            if (dt2.Any())
            {
                total = Conv.ToInt(dt2.FirstOrDefault("total_count"));
            }
            return dt;
        }
        /// <summary>
        /// Returns every detail line of one formula in flow_id order, with item_name null where the
        /// line's item_no has no match in bi_t_item_info.
        /// </summary>
        public DataTable GetFormulaDetail(string formula_no)
        {
            string _sql = @"select a.*, b.item_name
            from bi_t_formula_detail a
                     left join bi_t_item_info b on a.item_no = b.item_no
            where a.formula_no = @formula_no
            order by a.flow_id";
            return Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@formula_no", formula_no) });
        }

        /// <summary>
        /// 删除菜谱
        /// </summary>
        /// <param name="formula_no"></param>
        public void DelFormula(string formula_no)
        {
            try
            {
                // Lines are deleted before the header inside one transaction; any failure rolls
                // both deletes back and the exception is rethrown to the caller.
                Db.BeginTran();
                string _sql = "delete from bi_t_formula_detail where formula_no=@formula_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@formula_no", formula_no) });
                _sql = "delete from bi_t_formula_main where formula_no=@formula_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@formula_no", formula_no) });
                Db.CommitTran();
            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the connection is closed after every call.
                Db.CloseConn();
            }
        }
        /// <summary>
        /// 添加菜谱
        /// </summary>
        /// <param name="item"></param>
        /// <param name="lines"></param>
        public void AddFormula(bi_t_formula_main item,List<bi_t_formula_detail> lines,string oper_id)
        {
            try
            {
                Db.BeginTran();
                // Checked after BeginTran, so this exception goes through the catch, which rolls
                // back the transaction just opened and rethrows.
                if (lines.Count == 0)
                {
                    throw new Exception("菜谱物料不能为空");
                }
                // Takes the largest existing formula_no, or 0 when the table is empty, as the base
                // for the next number.
                string _sql="select isnull(max(formula_no),0) from bi_t_formula_main";
                object obj=Db.ExecuteScalar(_sql);
                int _formula_no = Conv.ToInt(obj)+1;
                // e.g. max "000041" becomes 41, then 42, then "000042"; padding to six digits
                // keeps text order equal to numeric order, so the max of the text column finds the
                // highest number.
                string formula_no = _formula_no.ToString().PadLeft(6, '0');
                item.formula_no = formula_no;
                item.oper_date = DateTime.Now;
                item.oper_id = oper_id;
                // New formulas are shown, private and owned by the operator, so GetFormulaList
                // returns them only for that same oper_id.
                item.display_flag = "1";
                item.is_private = "1";
                item.supcust_no = oper_id;
                Db.Insert(item);

                int flow_id = 0;
                foreach (var line in lines)
                {
                    string _sql1 = "select top 1 * from bi_t_item_info where item_no=@item_no";
                    DataTable dt1 = Db.ExecuteToTable(_sql1, new IDbDataParameter[] { Param("@item_no", line.item_no) });
                    // unit_factor stays 1 unless the item's own unit is KG and the line is entered
                    // in G; e.g. item unit "kg" with line unit "g" gives 1000, the comparison
                    // ignores case, and an unknown item_no keeps 1.
                    decimal unit_factor = 1;
                    if (Helper.ValueHelper.Any(dt1))
                    {
                        if (Helper.ValueHelper.FirstOrDefault(dt1, "unit_no").ToUpper() == "KG" && line.unit_no.ToUpper() == "G")
                        {
                            unit_factor = 1000;
                        }
                    }
                    line.formula_no = formula_no;
                    // Post-increment numbers lines from 0 in list order, the order detail queries
                    // sort by.
                    line.flow_id = flow_id++;
                    line.unit_factor = unit_factor;
                    Db.Insert(line);
                }

                
                Db.CommitTran();
                
            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }
        /// <summary>
        /// 修改菜谱
        /// </summary>
        /// <param name="item"></param>
        /// <param name="lines"></param>
        /// <param name="oper_id"></param>
        public void UpdateFormula(bi_t_formula_main item,List<bi_t_formula_detail> lines,string oper_id)
        {
            try
            {
                Db.BeginTran();
                if (lines.Count == 0)
                {
                    throw new Exception("菜谱物料不能为空");
                }
                // Only name, price, type and pro are overwritten, plus the operator and time; the
                // owner, privacy and display flags set at creation are left as they were.
                string _sql=@"update bi_t_formula_main
                set formula_name=@formula_name,
                    price=@price,
                    formula_type=@formula_type,
                    formula_pro=@formula_pro,
                    oper_id=@oper_id,
                    oper_date=getdate()
                where formula_no = @formula_no;";
                Db.ExecuteScalar(_sql, new IDbDataParameter[]
                {
                    Param("@formula_name", item.formula_name),
                    Param("@price", item.price),
                    Param("@formula_type", item.formula_type),
                    Param("@formula_pro", item.formula_pro),
                    Param("@oper_id", oper_id),
                    Param("@formula_no", item.formula_no)
                });
                // Lines are replaced wholesale: all old lines are deleted and the new list is
                // inserted with fresh flow_ids from 0.
                _sql = "delete from bi_t_formula_detail where formula_no=@formula_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@formula_no", item.formula_no) });

                int flow_id = 0;
                foreach (var line in lines)
                {
                    string _sql1 = "select top 1 * from bi_t_item_info where item_no=@item_no";
                    DataTable dt1 = Db.ExecuteToTable(_sql1, new IDbDataParameter[] { Param("@item_no", line.item_no) });
                    // Same KG/G factor rule as AddFormula; the two loops have to be changed
                    // together.
                    decimal unit_factor = 1;
                    if (Helper.ValueHelper.Any(dt1))
                    {
                        if (Helper.ValueHelper.FirstOrDefault(dt1, "unit_no").ToUpper() == "KG" && line.unit_no.ToUpper() == "G")
                        {
                            unit_factor = 1000;
                        }
                    }
                    line.formula_no = item.formula_no;
                    line.flow_id = flow_id++;
                    line.unit_factor = unit_factor;
                    Db.Insert(line);
                }

                Db.CommitTran();
            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }


        /// <summary>
        /// 菜单预定记录
        /// </summary>
        /// <param name="date1"></param>
        /// <param name="date2"></param>
        /// <param name="keyword"></param>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public DataTable GetMenuOrderList(string date1, string date2, string keyword, int page_no, int page_size, out int total,string oper_id)
        {
            // Lists only orders whose supcust_no equals oper_id, latest use_date1 first; keyword
            // and both dates are optional filters.
            total = 0;
            string _s = @"SELECT *
            FROM (SELECT ROW_NUMBER() OVER (ORDER BY a.use_date1 desc) AS rowid, a.*, b.sup_name
                  from co_t_menu_order_main a
                           left join bi_t_supcust_info b on a.supcust_no = b.supcust_no
                  where a.supcust_no = @oper_id
                    and a.display_flag = '1'";
            // Each optional clause is added only when its input is not blank, yet all four
            // parameters are always bound.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                _s += "and (a.sheet_no like @keyword + '%' or b.sup_name like @keyword + '%') ";
            }
            if (!string.IsNullOrWhiteSpace(date1))
            {
                // Style 120 renders use_date1 as yyyy-mm-dd text, so date1 and date2 are compared
                // as strings and sort correctly only in that same form.
                _s += "and convert(varchar(10),a.use_date1,120)>=@date1 ";
            }
            if (!string.IsNullOrWhiteSpace(date2))
            {
                _s += "and convert(varchar(10),a.use_date1,120)<=@date2";
            }
            // Closes the inner select and applies the same rowid window as GetFormulaList.
            _s += $") t WHERE t.rowid > {(page_no - 1) * page_size} AND t.rowid <= {page_no * page_size}";
            DataTable dt = Db.ExecuteToTable(_s, new IDbDataParameter[]
            {
                Param("@oper_id", oper_id),
                Param("@keyword", keyword),
                Param("@date1", date1),
                Param("@date2", date2)
            });

            // The count query is rebuilt with the same optional clauses, so total matches the
            // unpaged result.
            _s = @"select count(*) as total_count
            from co_t_menu_order_main a
                     left join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where a.supcust_no = @oper_id
              and a.display_flag = '1'";
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                _s += "and (a.sheet_no like @keyword + '%' or b.sup_name like @keyword + '%') ";
            }
            if (!string.IsNullOrWhiteSpace(date1))
            {
                _s += "and convert(varchar(10),a.use_date1,120)>=@date1 ";
            }
            if (!string.IsNullOrWhiteSpace(date2))
            {
                _s += "and convert(varchar(10),a.use_date1,120)<=@date2";
            }
            DataTable dt2 = Db.ExecuteToTable(_s, new IDbDataParameter[]
            {
                Param("@oper_id", oper_id),
                Param("@keyword", keyword),
                Param("@date1", date1),
                Param("@date2", date2)
            });
            if (dt2.Rows.Count>0)
            {
                total = Conv.ToInt(dt2.FirstOrDefault("total_count"));
            }
            return dt;


        }
        /// <summary>
        /// Returns the order header, and through lines its detail rows in flow_id order. Each line
        /// carries its formula's name, price, type and pro, plus the header's use_date1, customer
        /// number and customer name.
        /// </summary>
        public DataTable GetMenuOrderDetail(string sheet_no,out DataTable lines)
        {
            string _sql = @"select a.*, b.sup_name
            from co_t_menu_order_main a
                     left join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where a.sheet_no = @sheet_no";
            DataTable mains = Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
            _sql = @"select a.*,
                   b.formula_name,
                   b.price,
                   b.formula_type,
                   b.formula_pro,
                   c.use_date1,
                   c.supcust_no,
                   d.sup_name
            from co_t_menu_order_detail a
                     left join bi_t_formula_main b on a.formula_no = b.formula_no
                     left join co_t_menu_order_main c on a.sheet_no = c.sheet_no
                     left join bi_t_supcust_info d on c.supcust_no = d.supcust_no
            where a.sheet_no = @sheet_no
            order by a.flow_id ";
            lines = Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
            return mains;
        }

        /// <summary>
        /// 删除菜单预定
        /// </summary>
        /// <param name="sheet_no"></param>
        public void DelMenuOrder(string sheet_no)
        {
            try
            {
                // Lines are deleted before the header in one transaction, following the same
                // pattern as DelFormula.
                Db.BeginTran();
                string _sql = "delete from co_t_menu_order_detail where sheet_no=@sheet_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
                _sql = "delete from co_t_menu_order_main where sheet_no=@sheet_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
                Db.CommitTran();
            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }
        /// <summary>
        /// 添加菜单预定
        /// </summary>
        /// <param name="item"></param>
        /// <param name="lines"></param>
        /// <param name="oper_id"></param>
        public void AddMenuOrder(co_t_menu_order_main item,List<co_t_menu_order_detail> lines,string oper_id)
        {
            try
            {
                Db.BeginTran();
                if (lines.Count == 0)
                {
                    throw new Exception("菜品不能为空");
                }
                // Only the day of use_date1, as yyyy-MM-dd text matching style 120 in the SQL, so
                // an order for the same customer and day is found whatever its time.
                string use_date = string.Format("{0:yyyy-MM-dd}", item.use_date1);
                string _sql = @"select sheet_no
                from co_t_menu_order_main
                where supcust_no = @supcust_no
                  and convert(varchar(10), use_date1, 120) = @use_date ";
                DataTable dt = Db.ExecuteToTable(_sql, new IDbDataParameter[] { Param("@supcust_no", item.supcust_no), Param("@use_date", use_date) });
                // When an order already exists for this customer and day, the matching headers and
                // the detail lines of the first sheet_no found are deleted before the new order is
                // inserted under a new number.
                if (dt.Rows.Count>0)
                {
                    _sql = @"delete
                    from co_t_menu_order_main
                    where supcust_no = @supcust_no
                      and convert(varchar(10), use_date1, 120) = @use_date";
                    Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@supcust_no", item.supcust_no), Param("@use_date", use_date) });
                    _sql = "delete from co_t_menu_order_detail where sheet_no=@sheet_no";
                    Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_no", dt.FirstOrDefault("sheet_no")) });
                }
                // Called after BeginTran, so the counter update inside GetSheetNo is rolled back
                // if a later insert fails.
                string sheet_no = GetSheetNo("CD");
                item.sheet_no = sheet_no;
                item.oper_date = DateTime.Now;
                item.oper_id = oper_id;
                item.display_flag = "1";
                Db.Insert(item);

                int flow_id = 0;
                foreach (var line in lines)
                {
                    line.sheet_no = sheet_no;
                    // Pre-increment numbers menu lines from 1, unlike formula lines, which start
                    // at 0.
                    line.flow_id = ++flow_id;
                    Db.Insert(line);
                }


                Db.CommitTran();

            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 修改菜单预定
        /// </summary>
        /// <param name="item"></param>
        /// <param name="lines"></param>
        /// <param name="oper_id"></param>
        public void UpdateMenuOrder(co_t_menu_order_main item, List<co_t_menu_order_detail> lines, string oper_id)
        {
            try
            {
                Db.BeginTran();
                if (lines.Count == 0)
                {
                    throw new Exception("菜品不能为空");
                }
                // Header fields are overwritten in place and sheet_no is kept; unlike
                // AddMenuOrder, no existing order for the same customer and day is looked up.
                string _sql = @"update co_t_menu_order_main
                set supcust_no=@supcust_no,
                    use_date1=@use_date1,
                    use_date2=@use_date2,
                    oper_id=@oper_id,
                    oper_date=getdate()
                where sheet_no = @sheet_no";

                Db.ExecuteScalar(_sql, new IDbDataParameter[]
                {
                    Param("@supcust_no", item.supcust_no),
                    Param("@use_date1", item.use_date1),
                    Param("@use_date2", item.use_date2),
                    Param("@oper_id", oper_id),
                    Param("@sheet_no", item.sheet_no)
                });
                // Lines are replaced wholesale and renumbered from 1.
                _sql = "delete from co_t_menu_order_detail where sheet_no=@sheet_no";
                Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_no", item.sheet_no) });

                int flow_id = 0;
                foreach (var line in lines)
                {
                    line.sheet_no = item.sheet_no;
                    line.flow_id = ++flow_id;
                    Db.Insert(line);
                }


                Db.CommitTran();
            }
            catch (System.Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// Builds a sheet number from the counter row for front_str in sys_t_sheet_no, and throws
        /// when that row is missing or its value is blank.
        /// </summary>
        private string GetSheetNo(string front_str)
        {
            string _sql = "select sheet_value from sys_t_sheet_no where sheet_id=@sheet_id";
            string sheet_value = Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_id", front_str) })?.ToString();
            if (string.IsNullOrWhiteSpace(sheet_value))
            {
                throw new RenritroException("单号异常");
            }
            int int_sheet_value = Conv.ToInt(sheet_value);
            // The counter wraps from 9999 back to 1, so the suffix never needs more than four
            // digits.
            int_sheet_value++;
            if(int_sheet_value > 9999)
            {
                int_sheet_value = 1;
            }

            // The new value is an int computed here, so it is written into the SQL text, while
            // sheet_id stays a parameter.
            _sql = $"update sys_t_sheet_no set sheet_value={int_sheet_value} where sheet_id=@sheet_id";
            Db.ExecuteScalar(_sql, new IDbDataParameter[] { Param("@sheet_id", front_str) });
            // Prefix + "00" + yyMMdd + four-digit counter: with prefix "CD" and counter 7, the
            // result is "CD00", then today's yyMMdd, then "0007".
            return $"{front_str}00{DateTime.Now.ToString("yyMMdd")}{int_sheet_value.ToString().PadLeft(4, '0')}";
        }

        /// <summary>
        /// Returns every customer's number and name in number order, with no filtering.
        /// </summary>
        public DataTable GetCustList()
        {
            string _sql = "select supcust_no,sup_name from bi_t_supcust_info order by supcust_no ";
            DataTable dt = Db.ExecuteToTable(_sql);
            return dt;
        }
    }
}
