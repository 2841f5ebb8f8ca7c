/*
 * Serves the mina endpoints for formulas and menu orders, all backed by one FomulaService built on
 * the request's database context. List calls fill in default paging and return a page plus a
 * total. Detail calls return a header and, for menu orders, a line table. Add and update calls
 * build a header object from the arguments, parse the datas array of a JSON string into detail
 * rows, and pass both to the service with the operator id from _Oper.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;
using System.Collections.Generic;
using System.Data;

namespace Api.SingOut.b2b.mina
{
    [MustLogin]
    public class formula : BaseService
    {
        private readonly FomulaService bll;

        public formula()
        {
            bll = new FomulaService(GetDBContext());
        }
        /// <summary>
        /// 菜式列表
        /// </summary>
        public void get_formula_list([NotNull]string keyword,int page_no, int page_size)
        {
            // A page_no of 0 becomes 1 and a page_size of 0 becomes 9999, so a call with both left
            // at 0 gets the first 9999 rows in one page; negative values are passed on unchanged.
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;
            var datas = bll.GetFormulaList(keyword ,page_no, page_size, out total , _Oper.oper_id);
            // total is sent as a string, while datas goes out in whatever form GetFormulaList
            // returned.
            Sing("total", total.ToString());
            Sing("datas", datas);
        }
       

        /// <summary>
        /// 菜单列表 
        /// </summary>
        public void get_menu_order_list([NotNull] string keyword, [NotNull] string date1, [NotNull]string date2, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            int total;
            // The service takes the dates before the keyword, the reverse of this method's
            // parameter order, so swapping them here would filter on the wrong values.
            var datas = bll.GetMenuOrderList(date1, date2, keyword, page_no, page_size, out total , _Oper.oper_id);
            Sing("total", total.ToString());
            Sing("datas", datas);
        }
        /// <summary>
        /// 菜式明细
        /// </summary>
        /// <param name="formula_no"></param>
        [NotNull]
        public void get_formula_detail(string formula_no)
        {
            Sing("datas", bll.GetFormulaDetail(formula_no));
        }
        /// <summary>
        /// 菜单明细
        /// </summary>
        [NotNull]
        public void get_menu_order(string sheet_no)
        {
            DataTable lines;
            // The header comes back as the return value and the line items as a separate table,
            // sent under datas and lines.
            var datas = bll.GetMenuOrderDetail(sheet_no, out lines);
            Sing("datas", datas);
            Sing("lines", lines);
        }

        /// <summary>
        /// 删除菜式
        /// </summary>
        [NotNull]
        public void del_formula(string formula_no)
        {
            bll.DelFormula(formula_no);
        }
        /// <summary>
        /// 删除菜单
        /// </summary>
        [NotNull]
        public void del_menu_order(string sheet_no)
        {
            bll.DelMenuOrder(sheet_no);
        }
        /// <summary>
        /// 新增菜式
        /// </summary>
        [NotNull]
        public void add_formula(string formula_name, decimal price, string formula_type, string formula_pro, string json)
        {
            // No formula_no is set on the header here, unlike upd_formula.
            bi_t_formula_main main = new bi_t_formula_main
            {
                formula_name = formula_name,
                price = price,
                formula_type = formula_type,
                formula_pro = formula_pro
            };

            ReadContextByJson context = new ReadContextByJson(json);
            var details = new List<bi_t_formula_detail>();
            // When Read yields an empty string for datas, ReadList is skipped and AddFormula still
            // runs with an empty details list.
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    // Each JSON line supplies item_no and unit_no as text, and qty and price as
                    // text converted by Conv.ToDecimal; the line gets no formula_no here.
                    bi_t_formula_detail detail = new bi_t_formula_detail
                    {
                        item_no = line.Read("item_no"),
                        qty = Conv.ToDecimal(line.Read("qty")),
                        price = Conv.ToDecimal(line.Read("price")),
                        unit_no = line.Read("unit_no")
                    };
                    details.Add(detail);
                }
            }
            bll.AddFormula(main, details, _Oper.oper_id);
        }
        /// <summary>
        /// 修改菜式
        /// </summary>
        [NotNull]
        public void upd_formula(string formula_no, string formula_name, decimal price, string formula_type, string formula_pro, string json)
        {
            bi_t_formula_main main = new bi_t_formula_main
            {
                formula_no=formula_no,
                formula_name = formula_name,
                price = price,
                formula_type = formula_type,
                formula_pro = formula_pro
            };

            ReadContextByJson context = new ReadContextByJson(json);
            var details = new List<bi_t_formula_detail>();
            // The same datas guard as in add_formula applies: an empty datas value leaves details
            // empty.
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    // Every detail is stamped with the header's formula_no, so the lines passed to
                    // UpdateFormula carry the same key as main.
                    bi_t_formula_detail detail = new bi_t_formula_detail
                    {
                        formula_no = main.formula_no,
                        item_no = line.Read("item_no"),
                        qty = Conv.ToDecimal(line.Read("qty")),
                        price = Conv.ToDecimal(line.Read("price")),
                        unit_no = line.Read("unit_no")
                    };
                    details.Add(detail);
                }
            }
            bll.UpdateFormula(main, details, _Oper.oper_id);
        }
        /// <summary>
        /// 新增菜单
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="use_date1"></param>
        /// <param name="use_date2"></param>
        /// <param name="json"></param>
        [NotNull]
        public void add_memu_order(string supcust_no, System.DateTime use_date1, System.DateTime use_date2, string json)
        {
            // The header holds only the customer and the date range; its sheet_no is left unset,
            // unlike upd_menu_order.
            co_t_menu_order_main main = new co_t_menu_order_main
            {
                supcust_no = supcust_no,
                use_date1 = use_date1,
                use_date2 = use_date2
            };

            ReadContextByJson context = new ReadContextByJson(json);
            var details = new List<co_t_menu_order_detail>();
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    // Each menu line takes formula_no, menu_type and use_type as text, and qty
                    // through Conv.ToDecimal.
                    co_t_menu_order_detail detail = new co_t_menu_order_detail
                    {
                        formula_no = line.Read("formula_no"),
                        qty = Conv.ToDecimal(line.Read("qty")),
                        menu_type = line.Read("menu_type"),
                        use_type = line.Read("use_type")
                    };
                    details.Add(detail);
                }
            }
            bll.AddMenuOrder(main, details, _Oper.oper_id);
        }
        /// <summary>
        /// 修改菜单
        /// </summary>
        [NotNull]
        public void upd_menu_order(string sheet_no, string supcust_no, System.DateTime use_date1 , System.DateTime use_date2, string json)
        {
            co_t_menu_order_main main = new co_t_menu_order_main
            {
                sheet_no=sheet_no,
                supcust_no = supcust_no,
                use_date1 = use_date1,
                use_date2 = use_date2
            };

            ReadContextByJson context = new ReadContextByJson(json);
            var details = new List<co_t_menu_order_detail>();
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    // Copying main.sheet_no onto each line keeps every line tied to the header
                    // being updated.
                    co_t_menu_order_detail detail = new co_t_menu_order_detail
                    {
                        sheet_no = main.sheet_no,
                        formula_no = line.Read("formula_no"),
                        qty = Conv.ToDecimal(line.Read("qty")),
                        menu_type = line.Read("menu_type"),
                        use_type = line.Read("use_type")
                    };
                    details.Add(detail);
                }
            }
            // The operator id from _Oper goes with every write, as in the other add and update
            // calls.
            bll.UpdateMenuOrder(main, details, _Oper.oper_id);
        }
    }
}
