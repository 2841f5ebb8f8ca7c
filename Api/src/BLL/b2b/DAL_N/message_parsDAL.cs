using Db.DbModels;
using Api.Helper;
using Db;
using Api.Model.b2b;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   message_pars 的摘要说明
    /// </summary>
    public class message_parsDAL
    {

        private readonly DBContext Db;

        public message_parsDAL(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary>
        /// Merchant-specific rows and the shared merid 0 rows both match; the merchant's own row comes
        /// first.
        /// </summary>
        public message_pars SelectById(int merid, int message_id)
        {
            string sql = string.Format(@"select * from message_pars 
            where (merid = '{0}' or merid = 0) and message_id = '{1}' 
            order by merid desc"
                    , merid, message_id);
            var result = Db.ExecuteToModel<message_pars>(sql);
            return result;
        }


    }
}
