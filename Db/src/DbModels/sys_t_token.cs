/*
 * A token row with no logic of its own.
 */
using System;


namespace Db.DbModels
{
    public class sys_t_token
    {
        public string token { get; set; }//token字符串
        public string oper_id { get; set; }//用户
        public string oper_type { get; set; }//操作类型，PORT
        /// <summary>
        /// Non-nullable, so an unset create_time reads as DateTime.MinValue.
        /// </summary>
        public DateTime create_time { get; set; }//创建时间
    }
}
