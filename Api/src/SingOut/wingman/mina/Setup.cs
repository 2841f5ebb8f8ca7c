/*
 * Reads and stores a per-operator setup record holding bqSize through BLL.wingman.SetupService.
 * The oper_id comes from the request parameters.
 */
using Api.Helper.Attributes;
using Db.DbModels;

namespace Api.SingOut.wingman.mina
{
    public class Setup : BaseService
    { 
        readonly BLL.wingman.SetupService bll;

        public Setup()
        {
            bll = new  BLL.wingman.SetupService(GetDBContext());
        }

        [NotNull]
        public void get(string oper_id)
        {
            Sing("data", bll.Get(oper_id));
        }

        [NotNull]
        public void insert(string oper_id,string bqSize)
        {
            // Only oper_id and bqSize are filled on the new record.
            bll.Insert(new sa_t_oper_setup
            {
                oper_id = oper_id,
                bqSize = bqSize
            });
        }
    }
}
