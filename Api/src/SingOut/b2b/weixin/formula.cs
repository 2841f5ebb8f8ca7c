/*
 * Lists, shows, deletes, adds and updates recipes (formulas) and menu orders for the session
 * operator, forwarding each call to one BLL.b2b.FomulaService built over GetDBContext(). Every
 * write follows the same pattern. The main record is built from plain parameters, and the lines
 * come from a JSON string whose datas array is read with ReadContextByJson. Both are then handed
 * to the service together with SessionHelper.oper_id. An update differs from an add only in
 * carrying the existing formula_no or sheet_no, which is also stamped onto each line.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;
using System;
using System.Collections.Generic;
using System.Data;

namespace Api.SingOut.b2b.weixin
{
    [MustLogin]
    public class formula : BaseService
    {
        readonly BLL.b2b.FomulaService bll;

        public formula()
        {
            bll = new BLL.b2b.FomulaService(GetDBContext());
        }

        /// <summary>
        /// 获取菜谱列表
        /// </summary>
        /// <param name="page_no"></param>
        /// <param name="page_size"></param>
        public void get_formula_list([NotNull] string keyword, int page_no, int page_size)
        {
            // A zero page_no or page_size counts as not given, so a request with both at 0 reaches
            // the service as page 1 with size 9999.
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            var dt = bll.GetFormulaList(keyword, page_no, page_size, out int total, SessionHelper.oper_id);
            // total is filled through the out parameter and sent as a string, while the rows are
            // sent under datas as returned.
            Sing("total", total.ToString());
            Sing("datas", dt);
        }

        public void get_menu_order_list([NotNull] string keyword,[NotNull] string date1,[NotNull] string date2, int page_no, int page_size)
        {
            if (page_no == 0) page_no = 1;
            if (page_size == 0) page_size = 9999;
            // The dates stay strings here; GetMenuOrderList receives them first, then keyword,
            // paging and oper_id.
            var dt = bll.GetMenuOrderList(date1, date2, keyword, page_no, page_size, out int total, SessionHelper.oper_id);
            Sing("total", total.ToString());
            Sing("datas", dt);
        }

        /// <summary>
        /// 获取菜谱详情
        /// </summary>
        /// <param name="formula_no"></param>
        [NotNull]
        public void get_formula_detail(string formula_no)
        {
            Sing("datas", bll.GetFormulaDetail(formula_no));
        }

        [NotNull]
        public void get_menu_order(string sheet_no)
        {
            // The header comes back as the return value and the lines as an out DataTable, and
            // both are sent.
            var dt = bll.GetMenuOrderDetail(sheet_no, out DataTable lines);
            Sing("datas", dt);
            Sing("lines", lines);
        }


        /// <summary>
        /// [停用]菜谱
        /// </summary>
        /// <param name="formula_no"></param>
        [NotNull]
        public void del_formula(string formula_no)
        {
            bll.DelFormula(formula_no);
        }

        [NotNull]
        public void del_menu_order(string sheet_no)
        {
            bll.DelMenuOrder(sheet_no);
        }

        /// <param name="formula_name">菜谱名称</param>
        /// <param name="price">菜谱售价</param>
        /// <param name="formula_type">菜谱类型 S门店类</param>
        /// <param name="formula_pro">生产类型 M自制 B外购</param>
        /// <param name="json">datas【item_no商品编码,qty商品数量，price单价，unit_no单位】</param>
        [NotNull]
        public void add_formula(string formula_name, decimal price, string formula_type, string formula_pro, string json)
        {
            var main = new bi_t_formula_main { formula_name = formula_name, price = price, formula_type = formula_type, formula_pro = formula_pro };

            // json is expected to hold a datas array whose entries carry item_no, qty, price and
            // unit_no.
            ReadContextByJson rdj = new ReadContextByJson(json);
            var details = new List<bi_t_formula_detail>();
            // When datas reads as empty, details stays empty and the main record is still passed
            // on without lines.
            if (rdj.Read("datas") != "")
            {
                foreach (var item in rdj.ReadList("datas"))
                {
                    // qty and price go through Conv.ToDecimal, turning each entry's text into a
                    // decimal; formula_no is not set on these lines, unlike in upd_formula.
                    var model = new bi_t_formula_detail { item_no = item.Read("item_no"), qty = Conv.ToDecimal(item.Read("qty")), price = Conv.ToDecimal(item.Read("price")), unit_no = item.Read("unit_no") };
                    details.Add(model);
                }
            }
            // The main record, its lines and the operator go to the service in a single call.
            bll.AddFormula(main, details, SessionHelper.oper_id);

        }

        [NotNull]
        public void upd_formula(string formula_no, string formula_name, decimal price, string formula_type, string formula_pro, string json)
        {
            var main = new bi_t_formula_main { formula_no = formula_no, formula_name = formula_name, price = price, formula_type = formula_type, formula_pro = formula_pro };

            ReadContextByJson rdj = new ReadContextByJson(json);
            var details = new List<bi_t_formula_detail>();
            if (rdj.Read("datas") != "")
            {
                foreach (var item in rdj.ReadList("datas"))
                {
                    // Each line is stamped with the formula_no being updated, so the lines match
                    // the main record.
                    var model = new bi_t_formula_detail { formula_no = main.formula_no, item_no = item.Read("item_no"), qty = Conv.ToDecimal(item.Read("qty")), price = Conv.ToDecimal(item.Read("price")), unit_no = item.Read("unit_no") };
                    details.Add(model);
                }
            }
            bll.UpdateFormula(main, details, SessionHelper.oper_id);
        }

        [NotNull]
        public void add_memu_order(string supcust_no, DateTime use_date1, DateTime use_date2, string json)
        {
            var main = new co_t_menu_order_main { supcust_no = supcust_no, use_date1 = use_date1, use_date2 = use_date2 };

            ReadContextByJson rdj = new ReadContextByJson(json);
            var details = new List<co_t_menu_order_detail>();
            if (rdj.Read("datas") != "")
            {
                foreach (var item in rdj.ReadList("datas"))
                {
                    // Here each datas entry names a formula_no with qty, menu_type and use_type,
                    // rather than goods lines.
                    var model = new co_t_menu_order_detail { formula_no = item.Read("formula_no"), qty = Conv.ToDecimal(item.Read("qty")), menu_type = item.Read("menu_type"), use_type = item.Read("use_type") };
                    details.Add(model);
                }
            }
            bll.AddMenuOrder(main, details, SessionHelper.oper_id);
        }


        [NotNull]
        public void upd_menu_order(string sheet_no, string supcust_no, DateTime use_date1, DateTime use_date2, string json)
        {
            var main = new co_t_menu_order_main { sheet_no = sheet_no, supcust_no = supcust_no, use_date1 = use_date1, use_date2 = use_date2 };

            ReadContextByJson rdj = new ReadContextByJson(json);
            var details = new List<co_t_menu_order_detail>();
            if (rdj.Read("datas") != "")
            {
                foreach (var item in rdj.ReadList("datas"))
                {
                    // As in upd_formula, the sheet_no being updated is copied onto every line.
                    var model = new co_t_menu_order_detail { sheet_no = main.sheet_no, formula_no = item.Read("formula_no"), qty = Conv.ToDecimal(item.Read("qty")), menu_type = item.Read("menu_type"), use_type = item.Read("use_type") };
                    details.Add(model);
                }
            }
            bll.UpdateMenuOrder(main, details, SessionHelper.oper_id);
        }
    }
}
