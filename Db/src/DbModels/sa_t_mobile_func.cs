/*
 * Pairs an integer func_id with a func_name and holds no logic.
 */
namespace Db.DbModels
{
    public class sa_t_mobile_func
    {
        public int func_id { get; set; }
        public string func_name { get; set; }
    }
}
