/*
 * Fetches a print template by id through BLL.b2b.PrintService and sends it under datas.
 */
using Api.Helper.Attributes;

namespace Api.SingOut.wingman.mina
{
    public class print : BaseService
    {
        readonly BLL.b2b.PrintService bll;

        public print()
        {
            bll = new BLL.b2b.PrintService(GetDBContext());
        }

        [NotNull]
        public void GetTemplate(string id)
        {
            Sing("datas", bll.Get_Template(id));
        }

    }
}
