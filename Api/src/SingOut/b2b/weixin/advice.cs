/*
 * Lets a logged-in user page through advice records and submit new ones. Both calls go through one
 * BLL.b2b.AdviceService built over GetDBContext(), and both are keyed by SessionHelper.wx_open_id.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;

namespace Api.SingOut.b2b.weixin
{
    [MustLogin]
    public  class advice : BaseService
    {
        readonly BLL.b2b.AdviceService bll;

        public advice()
        {
            bll = new BLL.b2b.AdviceService(GetDBContext());
        }

        [NotNull]
        public  void get_list(int pageIndex,  int pageSize)
        {
            var dt = bll.GetList(pageIndex, pageSize, out int total, SessionHelper.wx_open_id);
            Sing("datas", dt);
            Sing("total", total);
        }

        public void add(string use_ask)
        {
            // Only use_ask comes from the request; the open id and MerId are passed to Add
            // separately.
            var model = new Db.DbModels.advice { use_ask = use_ask };
            bll.Add(model, SessionHelper.wx_open_id, SessionHelper.MerId);
        }
    }
}
