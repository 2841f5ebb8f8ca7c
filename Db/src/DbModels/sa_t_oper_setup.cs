/*
 * Ties a bqSize value, stored as a string, to an oper_id.
 */
namespace Db.DbModels
{
    public class sa_t_oper_setup
    {
        public string oper_id { get; set; }
        public string bqSize { get; set; }

    }
}
