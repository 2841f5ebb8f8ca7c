/*
 * Authenticates mobile operators from sa_t_mobile_oper and issues tokens through TokenHelper.
 * Sup_Coordinate_Login issues an h5 ctoken and returns the operator's store number. Login also
 * rebinds the WeChat open_id and returns a mini-program token together with the operator's latest
 * supplier. Both run the same checks in a fixed order (account exists, password, enabled flag,
 * module rights), so the first check that fails decides the error message. GetAuth turns the comma
 * list in oper_auth into rows of sa_t_mobile_func, and update_password changes a customer's
 * password in v_customer once the old one matches.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Db;
using Db.DbModels;
using Api.Model;
using Api.Helper;
using Api.Helper.Exceptions;

namespace Api.BLL.wingman
{
    /// <summary> 登录用户 </summary>
    public class OperService
    {
        private readonly Db.DBContext Db;
        /// <summary>
        /// The context is kept for the service's lifetime and used by every query below.
        /// </summary>
        public OperService(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary> 登录 </summary>
        public LoginUser_Info Sup_Coordinate_Login(string oper_id, string pwd, out string ctoken)
        {
            string sql = $@"select * 
            from sa_t_mobile_oper
            where oper_id = @oper_id 
               or login_no = @oper_id";
            // The typed value is matched against both oper_id and login_no, so a user may sign in
            // with either, and a null id is sent as an empty string.
            var oper = Db.ExecuteToModel<sa_t_mobile_oper>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper_id ?? "")
            });
            if (oper == null)
                throw new RenritroException("用户不存在");
            // A stored MD5 (32 characters) is matched by the MD5 of the typed password only
            if (((oper.oper_pwd ?? "").Length == 32 || (oper.oper_pwd ?? "") != pwd) && MD5Helper.NewMd5(pwd ?? "") != oper.oper_pwd)
                throw new RenritroException("密码不正确");
            // Only display_flag '1' counts as enabled; null or any other value is rejected.
            if (oper.display_flag != "1")
                throw new RenritroException("账号已被禁用");
            if (string.IsNullOrWhiteSpace(oper.oper_auth))
                throw new RenritroException("账号没有任何模块权限");

            //查询是否有群组/供应商/批发商,获取supcust_no
            string sup_sql = $@"select supcust_no 
            from sa_t_mobile_data_main
            where oper_id = @oper_id";
            // ExecuteScalar gives the first column of the first row, so with several linked rows
            // one supcust_no is taken in no set order, and with none supcust_no stays null.
            string supcust_no = Db.ExecuteScalar(sup_sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper.oper_id ?? "")
            })?.ToString();

            // Inserts an h5 token row; ctoken reaches the caller through the out parameter
            // alongside the returned user info.
            TokenHelper.Sup_Coordinate_AddToken(oper.oper_id, supcust_no, out ctoken);

            return new LoginUser_Info
            {
                oper_id = oper.oper_id,
                oper_name = oper.oper_name,
                supcust_no = supcust_no
            };
        }

        /// <summary> 登录 </summary>
        public string Login(string oper_id, string pwd, string openid, out sa_t_mobile_oper oper, out bi_t_supcust_info supcust)
        {
            string sql = $@"select * from sa_t_mobile_oper
            where oper_id = @oper_id or login_no = @oper_id";
            oper = Db.ExecuteToModel<sa_t_mobile_oper>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper_id ?? "")
            });
            if (oper == null)
                throw new RenritroException("用户不存在");
            // Same password rule as Sup_Coordinate_Login: a 32-character stored value needs the
            // MD5 of pwd, any other needs an exact or MD5 match.
            if (((oper.oper_pwd ?? "").Length == 32 || (oper.oper_pwd ?? "") != pwd) && MD5Helper.NewMd5(pwd ?? "") != oper.oper_pwd)
                throw new RenritroException("密码不正确");
            if (oper.display_flag != "1")
                throw new RenritroException("账号已被禁用");
            if (string.IsNullOrWhiteSpace(oper.oper_auth))
                throw new RenritroException("账号没有任何模块权限");
            //查询是否有群组/供应商/批发商,获取supcust_no
            string sup_sql = $@"select top(1) b.* from sa_t_mobile_data_main as a
            inner join bi_t_supcust_info as b on a.supcust_no = b.supcust_no
            where a.oper_id = @oper_id and b.supcust_flag = 'S'
            order by a.create_time desc";
            // Only a supplier (flag 'S') is taken, the most recently linked one; supcust is null
            // when the operator has none.
            supcust = Db.ExecuteToModel<bi_t_supcust_info>(sup_sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper.oper_id ?? "")
            });

            // The binding is rewritten only when the given openid differs from the stored one,
            // such as on a first login or when another account signs in from the same WeChat.
            if (openid != oper.open_id)
            {
                oper.open_id = openid;
                //清除下关联本机微信号的账号
                //避免了pad登录时将手机端的open_id覆盖掉
                string update_sql = $@"update sa_t_mobile_oper set open_id = '' where open_id = @openid;";
                // Both statements run as one batch: the first frees this openid from every
                // account, so it ends up bound to one account only, and the second sets it on the
                // account matched by the same oper_id/login_no as the login query.
                update_sql += $@"update sa_t_mobile_oper set open_id = @openid 
                where oper_id = @oper_id or login_no = @oper_id";
                Db.ExecuteScalar(update_sql, new IDbDataParameter[]
                {
                    new SqlParameter("@openid", openid ?? ""),
                    new SqlParameter("@oper_id", oper_id ?? "")
                });
            }
            // Every login adds a new token row; older rows stay valid until ExpireHours pass, and
            // ClearExpiredToken then deletes the expired ones.
            TokenHelper.AddToken(oper.oper_id, out string token);

            TokenHelper.ClearExpiredToken();

            return token;
        }

        /// <summary> 获取权限 </summary>
        public DataTable GetAuth(string oper_id)
        {
            string sql = $@"select * from sa_t_mobile_oper
            where oper_id = @oper_id";
            var oper = Db.ExecuteToModel<sa_t_mobile_oper>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper_id ?? "")
            });
            if (oper == null)
                throw new RenritroException(RestType.RestUnauthorized, "用户不存在");
            // Ids are compared as text, so a space around an id, as in '3, 1', stops it from
            // matching.
            string[] authlist = oper.oper_auth.Split(',');
            string sql2 = $@"select * from sa_t_mobile_func
            order by func_id";
            var funclist = Db.ExecuteToList<sa_t_mobile_func>(sql2);
            // Join keeps the order of authlist and drops ids with no matching func_id, so
            // oper_auth '3,9,1' with no function 9 yields functions 3 then 1; a repeated id yields
            // a repeated row.
            var resultlist = authlist.Join(funclist, a => a, b => b.func_id.ToString(), (a, b) => b).ToList();

            // The list becomes a table with one column per public property of sa_t_mobile_func.
            return resultlist.ToDataTable<sa_t_mobile_func>();
        }

        /// <summary> 修改客户密码 </summary>
        public void update_password(string cus_no, string vip_pass, string new_vip_pass)
        {
            string sql = $@"select * from v_customer 
            where cus_no=@cus_no ";
            var cus = Db.ExecuteToModel<v_customer>(sql, new IDbDataParameter[]
            {
                new SqlParameter("@cus_no", cus_no ?? "")
            });
            // The old password is compared as stored, without hashing, and the new one is written
            // exactly as given.
            if ((cus.cus_pwd ?? "") != vip_pass)
            {
                throw new RenritroException(RestType.RestError, "原密码有误");
            }
            string update_sql = $@"update v_customer set cus_pwd = @cus_pwd
            where cus_no = @cus_no";
            Db.ExecuteScalar(update_sql, new IDbDataParameter[]
            {
                new SqlParameter("@cus_pwd", new_vip_pass ?? ""),
                new SqlParameter("@cus_no", cus.cus_no ?? "")
            });
        }
    }
}
