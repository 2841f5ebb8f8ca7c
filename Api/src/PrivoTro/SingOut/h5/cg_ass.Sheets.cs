/*
 * Endpoints that let the purchase assistant browse receipt sheets and put-shelf sheets. Each
 * method asks the NewCgAssService in bll for a table, cuts one page out of it with
 * ValueHelper.GetPage and writes the rows with Count, Page and Size through Sing. The two detail
 * methods also send header fields or return the whole table. The bll field is shared with the
 * other part of this partial class, whose constructor fills it, and _Oper supplies the logged-in
 * operator.
 */
using Api;
using Api.Model.wingman;
using Api.Helper;
using Api.Helper.Attributes;
using Api.BLL.wingman;
using System;

namespace PrivoTro.SingOut.h5
{
    public partial class cg_ass : BaseService
    {
        /// <summary>
        /// This is assigned only in the constructor in the other part of cg_ass, and every method
        /// here depends on it.
        /// </summary>
        NewCgAssService bll;

        /// <summary>
        /// 获取入库单列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">截止时间</param>
        /// <param name="key">查询关键字</param>
        /// <param name="type">采购类型</param>
        /// <param name="page">第几页</param>
        /// <param name="size">每页条数</param>
        [MustLogin]
        [NotNull]
        public void GetCgOrderMain(DateTime begin,DateTime end,string key,string type,int page,int size)
        {
            // Paging happens after this call, and the service receives neither page nor size, so
            // those two do not narrow the query.
            var Dt = bll.Get_Cg_Order_Main(begin, end, key, "999", type, _Oper.oper_id);
            var result = ValueHelper.GetPage(Dt, page, size);
            Sing("list", result.Dt);
            Sing("Count", result.Count);
            Sing("Page", result.Page);
            Sing("Size", result.Size);
        }

        /// <summary>
        /// 获取入库单详情列表
        /// <param name="sheet_no">入库单单号</param>
        /// </summary> 
        /// <param name="page">第几页</param>
        /// <param name="size">每页条数</param> 
        [MustLogin]
        [NotNull]
        public void GetCgOrderDetail(string sheet_no, int page, int size)
        {
            var model = bll.Get_Cg_Order_Detail(sheet_no);
            // Header fields come from model.hand and go out one key each; only the body lines in
            // model.body are paged.
            Sing("sheet_no", model.hand.sheet_no);
            Sing("branch_no", model.hand.branch_no);
            Sing("oper_name", model.hand.oper_name);
            // Sent as a date only, in yyyy-MM-dd form, so the time of day is dropped.
            Sing("oper_date", model.hand.oper_date.ToString("yyyy-MM-dd"));
            Sing("sup_no", model.hand.sup_no);
            Sing("sup_name", model.hand.sup_name);
            Sing("show_num", model.hand.show_num);
            Sing("ask_no", model.hand.ask_no);
            Sing("work_man", model.hand.work_man);
            var result = ValueHelper.GetPage(model.body, page, size);
            Sing("list", result.Dt);
            Sing("Count", result.Count);
            Sing("Page", result.Page);
            Sing("Size", result.Size);
        }

        /// <summary>
        /// 获取上架单列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">截止时间</param>
        /// <param name="key">查询关键字</param>
        /// <param name="page">第几页</param>
        /// <param name="size">每页条数</param>
        [MustLogin]
        [NotNull]
        public void GetPutShelf(DateTime begin, DateTime end, string key,  int page, int size)
        {
            var Dt = bll.Get_PutShelf(begin, end, key);
            var result = ValueHelper.GetPage(Dt, page, size);
            Sing("list", result.Dt);
            Sing("Count", result.Count);
            Sing("Page", result.Page);
            Sing("Size", result.Size);
        }

        /// <summary>
        /// 获取上架单详情
        /// </summary>
        /// <param name="sheet_no">上架单单号</param>
        [MustLogin]
        [NotNull]
        public void GetPutShelfDetail(string sheet_no)
        {
            // Not paged: every line of the sheet goes out under "list", with no Count, Page or
            // Size.
            var Dt = bll.Get_PutShelf_Detail(sheet_no);
            Sing("list", Dt);
        }
        /// <summary>
        /// 获取上架汇总单列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">截止时间</param>
        /// <param name="key">查询关键字</param>
        /// <param name="page">第几页</param>
        /// <param name="size">每页条数</param>
        [MustLogin]
        public void GetPutShelfs(DateTime begin, DateTime end, string key, int page, int size)
        {
            // Unlike GetPutShelf, this query also receives the logged-in operator's oper_id.
            var Dt = bll.Get_PutShelfs(begin, end, key,_Oper.oper_id);
            var result = ValueHelper.GetPage(Dt, page, size);
            Sing("list", result.Dt);
            Sing("Count", result.Count);
            Sing("Page", result.Page);
            Sing("Size", result.Size);
        }
    }
}
