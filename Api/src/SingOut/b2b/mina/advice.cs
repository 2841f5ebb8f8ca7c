/*
 * Lets a logged-in caller page through and add advice entries; both actions pass the caller's
 * wx_open_id from _Oper to AdviceService.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db.DbModels;

namespace Api.SingOut.b2b.mina
{
    [MustLogin]
    public class advice : BaseService
    {
        private readonly AdviceService bll;

        public advice()
        {
            bll = new AdviceService(GetDBContext());
        }

        /// <summary>
        /// 评论列表
        /// </summary>
        [NotNull]
        public void get_list(int pageIndex, int pageSize)
        {
            int total;
            // GetList returns one page and fills total with the full count, so the client gets
            // both from one call.
            var datas = bll.GetList(pageIndex, pageSize, out total, _Oper.wx_open_id);
            Sing("datas", datas);
            Sing("total", total);
        }

        /// <summary>
        /// 新增评论或建议
        /// </summary>
        public void add(string use_ask)
        {
            Db.DbModels.advice mod = new Db.DbModels.advice
            {
                use_ask = use_ask
            };
            bll.Add(mod, _Oper.wx_open_id, 1);
        }
    }
}
