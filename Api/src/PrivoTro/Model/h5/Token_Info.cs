/*
 * Token payload with operator id, store number, creation time and expiry time; BaseService copies
 * only oper_id and supcust_no from it when the ctoken header is used.
 */
using System;

namespace PrivoTro.Model.h5
{
    public class Token_Info
    {
        /// <summary>
        /// 员工编号
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 截止时间
        /// </summary>
        public DateTime expiration_time { get; set; }
    }

}
