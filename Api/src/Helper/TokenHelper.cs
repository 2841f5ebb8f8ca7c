/*
 * Issues and checks login tokens stored as rows of sys_t_token. NewToken inserts a random token
 * with the operator and its kind, mina for the mini-program and h5 for the purchasing assistant.
 * Each Ver method accepts a token only if its row has the right kind and is younger than
 * ExpireHours. VerToken also loads the operator's profile and customer data and caches the result
 * per token, while ClearExpiredToken deletes rows past the same limit. Every method opens its own
 * DBContext on Appsetting.Conn.
 */
using Api.Helper.Exceptions;
using Api.Model;
using Db;
using Db.DbModels;
using PrivoTro.Model.h5;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;

namespace Api.Helper
{
    /// <summary>
    /// 登录令牌，保存在 sys_t_token。小程序的 token 与采购助理（h5）的 ctoken 以 oper_type 区分
    /// </summary>
    public static class TokenHelper
    {
        /// <summary>
        /// 令牌有效时长（小时）
        /// </summary>
        public const int ExpireHours = 24 * 7;

        /// <summary>
        /// Stored in oper_type, so a token of one kind is never accepted by the other kind's check.
        /// </summary>
        const string Mina = "mina";
        const string H5 = "h5";

        /// <summary>
        /// 商户编号：单一商户，与微信端登录时设置的一致
        /// </summary>
        const int MerId = 1;

        /// <summary>
        /// 为 sa_t_mobile_oper 中的用户创建小程序令牌
        /// </summary>
        public static void AddToken(string oper_id, out string token)
        {
            token = NewToken(oper_id, Mina);
        }

        /// <summary>
        /// 为采购助理创建令牌
        /// </summary>
        public static void Sup_Coordinate_AddToken(string oper_id, string supcust_no, out string token)
        {
            token = NewToken(oper_id, H5);
        }

        /// <summary>
        /// 删除过期的令牌
        /// </summary>
        public static void ClearExpiredToken()
        {
            // Uses the same cutoff as the checks, now minus 168 hours, so it removes only rows the
            // checks already reject.
            new DBContext(Appsetting.Conn).ExecuteScalar("delete from sys_t_token where create_time < @expire_time",
                new IDbDataParameter[] { new SqlParameter("@expire_time", DateTime.Now.AddHours(-ExpireHours).ToString("yyyy-MM-dd HH:mm:ss")) });
        }

        /// <summary>
        /// 校验小程序令牌，返回登录用户：sa_t_mobile_oper 的用户（业务员只有编号）及其在 sa_t_mobile_data_main 关联的客商（供应商优先）；
        /// 微信 open_id 取 sa_t_mobile_oper 的，没有时取客户登录时记在 bi_t_supcust_info 的
        /// </summary>
        public static LoginUser_Info VerToken(string token)
        {
            // Left joins keep the token row even without a matching operator or customer, so
            // oper_name and other columns may be null. Several linked customers give several rows,
            // and the order by picks a supplier first, then the most recent link. cus_level is 1
            // when the customer or its level is missing and '1' when the level is empty.
            string sql = @"select top 1 t.oper_id,
                   a.oper_name,
                   a.oper_type,
                   (case when isnull(a.open_id, '') = '' then c.open_id else a.open_id end) as wx_open_id,
                   a.display_flag,
                   b.supcust_no,
                   (case when isnull(c.cust_level, 1) = '' then '1' else isnull(c.cust_level, 1) end) as cus_level,
                   c.is_branch,
                   c.supcust_group
            from sys_t_token as t
                     left join sa_t_mobile_oper as a on t.oper_id = a.oper_id
                     left join sa_t_mobile_data_main as b on t.oper_id = b.oper_id
                     left join bi_t_supcust_info as c on b.supcust_no = c.supcust_no
            where t.token = @token and t.oper_type = @oper_type and t.create_time >= @expire_time
            order by (case when c.supcust_flag = 'S' then 0 else 1 end), b.create_time desc";
            var oper = new DBContext(Appsetting.Conn).ExecuteToModel<LoginUser_Info>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@token", token ?? ""),
                new SqlParameter("@oper_type", Mina),
                new SqlParameter("@expire_time", DateTime.Now.AddHours(-ExpireHours).ToString("yyyy-MM-dd HH:mm:ss"))
            });
            if (oper == null)
                throw new RenritroException(RestType.RestUnauthorized, "登录已失效");
            // MerId is set before caching, so the cached object carries it. Cache.Add returns the
            // entry already stored under the key, or null, so the first verification stores this
            // object for ExpireHours from that moment. Later calls with the same token get that
            // same instance back, including any changes made to it.
            oper.MerId = MerId;
            // 同一令牌的登录用户在有效期内保持，如微信端的会话：业务员设置的客户等级对其后的调用有效
            return HttpRuntime.Cache.Add("token_" + token, oper, null, DateTime.Now.AddHours(ExpireHours), Cache.NoSlidingExpiration, CacheItemPriority.Default, null) as LoginUser_Info ?? oper;
        }

        /// <summary>
        /// 校验采购助理令牌，门店取自 sa_t_mobile_data_main（与登录时相同）
        /// </summary>
        public static Token_Info Sup_Coordinate_VerToken(string ctoken)
        {
            // The store number is the first linked supcust_no in no set order, as in the scalar
            // lookup at login.
            string sql = @"select t.oper_id, t.create_time,
                   (select top 1 supcust_no from sa_t_mobile_data_main where oper_id = t.oper_id) as supcust_no
            from sys_t_token as t
            where t.token = @token and t.oper_type = @oper_type and t.create_time >= @expire_time";
            var info = new DBContext(Appsetting.Conn).ExecuteToModel<Token_Info>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@token", ctoken ?? ""),
                new SqlParameter("@oper_type", H5),
                new SqlParameter("@expire_time", DateTime.Now.AddHours(-ExpireHours).ToString("yyyy-MM-dd HH:mm:ss"))
            });
            if (info == null)
                throw new RenritroException(RestType.RestUnauthorized, "登录已失效");
            // Expiry is creation time plus 168 hours, so a token created at 09:00 expires at 09:00
            // seven days later.
            info.expiration_time = info.create_time.AddHours(ExpireHours);
            return info;
        }

        private static string NewToken(string oper_id, string oper_type)
        {
            // The N format gives 32 hex characters without hyphens, and create_time starts the
            // ExpireHours window.
            var model = new sys_t_token
            {
                token = Guid.NewGuid().ToString("N"),
                oper_id = oper_id,
                oper_type = oper_type,
                create_time = DateTime.Now
            };
            new DBContext(Appsetting.Conn).Insert(model);
            return model.token;
        }
    }
}
