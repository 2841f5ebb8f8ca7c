/*
 * Handles customer accounts: binding by open id, operator login, password change, company and bank
 * details, balances, group listings, recharge and account history, and SMS verification codes.
 * Login, PCLogin and mima_b2b_Login run one shared query that joins the mobile operator, its data
 * row and the supcust record. Each then accepts the password in several plain or MD5 forms. Login
 * and mima_b2b_Login also write the caller's open id when it differs from the stored one.
 * SaveCompany is the only method that uses a transaction. CheckVerCode can only succeed after
 * SendVerCode has stored a code for the customer's mobile.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using Db;
using Db.DbModels;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;

namespace Api.BLL.b2b
{
    public class CustomerService
    {
        private readonly DBContext Db;

        public CustomerService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Builds a SQL Server parameter, turning null into an empty string, so that a null id
        /// matches only rows whose column holds ''.
        /// </summary>
        private static IDbDataParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? "");
        }


        /// <summary>
        /// Reports the binding state of an open id through out parameters. Every output is set to a
        /// default first, so an unknown open id yields login_status "0" and empty or "0" values
        /// rather than an exception.
        /// </summary>
        public void VerifyBind(string open_id, out string login_status, out string oper_id, out string vip_pass,
            out string cus_level, out string is_branch, out string supcust_group)
        {
            string sql = @"select cus_no,
                   isnull(cus_pwd, '')    cus_pwd,
                   isnull(is_bind, '0')   is_bind,
                   status,
                   isnull(cus_level, '0') cus_level,
                   isnull(is_branch, '0') is_branch,
                   supcust_group
            from v_customer
            where open_id = @open_id";
            DataTable dt = Db.ExecuteToTable(sql, new[] { Param("@open_id", open_id) });
            login_status = "0";
            oper_id = "";
            vip_pass = "";
            cus_level = "0";
            is_branch = "0";
            supcust_group = "";
            if (dt != null && dt.Rows.Count > 0)
            {
                login_status = dt.FirstOrDefault("is_bind");
                // Only a bound account ("1") must have status "1". An unbound account passes
                // whatever its status is.
                if (login_status == "1" && dt.FirstOrDefault("status") != "1")
                {
                    throw new RenritroException(RestType.RestError, "账号状态异常！");
                }
                string pass = dt.FirstOrDefault("cus_pwd");
                // A 32-character stored password is treated as an MD5 hash and passed on
                // unchanged, and an empty one stays empty. Any other length is hashed and
                // lower-cased, so a 6-character stored text comes back as a 32-character hash.
                if (pass.Length == 32 || pass.Length == 0)
                {
                    vip_pass = pass;
                }
                else
                {
                    vip_pass = MD5Helper.ToMD5(pass).ToLower();
                }

                oper_id = dt.FirstOrDefault("cus_no");
                cus_level = dt.FirstOrDefault("cus_level");
                is_branch = dt.FirstOrDefault("is_branch");
                supcust_group = dt.FirstOrDefault("supcust_group");
            }
        }

        /// <summary>
        /// Looks up the operator by matching the same value against both oper_id and login_no. The
        /// first row read becomes oper.
        /// </summary>
        public void Login(string oper_id, string pwd, string open_id, string is_bind, out B2B_Oper oper)
        {
            string sql = @"select a.oper_id,
                   a.oper_name,
                   a.oper_pwd,
                   a.open_id,
                   b.supcust_no,
                   (case when isnull(c.cust_level, 1) = '' then '1' else isnull(c.cust_level, 1) end) as cus_level,
                   c.is_branch,
                   c.supcust_group
            from sa_t_mobile_oper as a
                     inner join sa_t_mobile_data_main as b on a.oper_id = b.oper_id
                     left join bi_t_supcust_info as c on b.supcust_no = c.supcust_no
                            where a.oper_id = @oper_id or a.login_no = @oper_id";
            oper = Db.ExecuteToModel<B2B_Oper>(sql, new[] { Param("@oper_id", oper_id) });

            if (oper == null)
            {
                throw new RenritroException(RestType.RestError, "用户不存在");
            }

            // The check fails only when all four pairings differ, each compared
            // case-insensitively: stored equals MD5(typed), stored equals typed, MD5(stored)
            // equals typed, or MD5(stored) equals MD5(typed). Any single match lets the login
            // through.
            if ((oper.oper_pwd?.ToLower() ?? "") != MD5Helper.NewMd5(pwd).ToLower()
                && (oper.oper_pwd?.ToLower() ?? "") != pwd.ToLower()
                && MD5Helper.NewMd5(oper.oper_pwd ?? "").ToLower() != pwd.ToLower()
                && MD5Helper.NewMd5(oper.oper_pwd ?? "").ToLower() != MD5Helper.NewMd5(pwd).ToLower())
            {
                throw new RenritroException(RestType.RestError, "密码错误");
            }

            // When the open id differs, it is written together with is_bind to the supcust record
            // whose number equals oper.oper_id. Nothing is written when the ids already match.
            if (oper.open_id != open_id)
            {
                string updSql = @"update bi_t_supcust_info set open_id=@open_id,is_bind=@is_bind
            where supcust_no = @oper_id;";
                Db.ExecuteScalar(updSql, new[] { Param("@open_id", open_id), Param("@is_bind", is_bind), Param("@oper_id", oper.oper_id) });
            }
        }

        /// <summary>
        /// Runs the same lookup and the same four-way password check as Login, but never writes an
        /// open id, so it changes nothing in the database.
        /// </summary>
        public void PCLogin(string oper_id, string pwd, out B2B_Oper oper)
        {
            string sql = @"select a.oper_id,
                   a.oper_name,
                   a.oper_pwd,
                   a.open_id,
                   (case when isnull(c.cust_level, 1) = '' then '1' else isnull(c.cust_level, 1) end) as cus_level,
                   c.is_branch,
                   b.supcust_no,
                   c.supcust_group
            from sa_t_mobile_oper as a
                     inner join sa_t_mobile_data_main as b on a.oper_id = b.oper_id
                     left join bi_t_supcust_info as c on b.supcust_no = c.supcust_no
                            where a.oper_id = @oper_id or a.login_no = @oper_id";
            oper = Db.ExecuteToModel<B2B_Oper>(sql, new[] { Param("@oper_id", oper_id) });

            if (oper == null)
            {
                throw new RenritroException(RestType.RestError, "用户不存在");
            }

            if ((oper.oper_pwd?.ToLower() ?? "") != MD5Helper.NewMd5(pwd).ToLower()
                && (oper.oper_pwd?.ToLower() ?? "") != pwd.ToLower()
                && MD5Helper.NewMd5(oper.oper_pwd ?? "").ToLower() != pwd.ToLower()
                && MD5Helper.NewMd5(oper.oper_pwd ?? "").ToLower() != MD5Helper.NewMd5(pwd).ToLower())
            {
                throw new RenritroException(RestType.RestError, "密码错误");
            }
        }


        /// <summary>
        /// 快速登录
        /// </summary>
        /// <param name="oper_id"></param>
        /// <param name="pwd"></param>
        /// <param name="open_id"></param>
        /// <param name="oper"></param>
        public bool mima_b2b_Login(string oper_id, string pwd, string open_id, out B2B_Oper oper, out string token)
        {
            try
            {
                string sql = @"select a.oper_id,
                   a.oper_name,
                   a.oper_pwd,
                   a.open_id,
                   (case when isnull(c.cust_level, 1) = '' then '1' else isnull(c.cust_level, 1) end) as cus_level,
                   c.is_branch,
                   b.supcust_no,
                   c.supcust_group
            from sa_t_mobile_oper as a
                     inner join sa_t_mobile_data_main as b on a.oper_id = b.oper_id
                     left join bi_t_supcust_info as c on b.supcust_no = c.supcust_no
            where a.oper_id = @oper_id or a.login_no = @oper_id";
                // Uses the same operator lookup as Login. Every failure below is caught, logged
                // with oper_id and open_id, and thrown again to the caller.
                oper = Db.ExecuteToModel<B2B_Oper>(sql, new[] { Param("@oper_id", oper_id) });

                if (oper == null)
                {
                    throw new RenritroException(RestType.RestError, "用户不存在");
                }

                // A stored MD5 (32 characters, as VerifyBind reads it) is matched by the typed password's
                // MD5 only, never by the stored text itself
                if ((oper.oper_pwd?.ToLower() ?? "") != MD5Helper.NewMd5(pwd)
                    && ((oper.oper_pwd ?? "").Length == 32 || (oper.oper_pwd?.ToLower() ?? "") != pwd.ToLower()))
                {
                    throw new RenritroException(RestType.RestError, "密码错误");
                }

                // Only open_id is rewritten here; is_bind keeps its stored value.
                if (oper.open_id != open_id)
                {
                    string updSql = @"update bi_t_supcust_info set open_id=@open_id
            where supcust_no = @oper_id;";
                    Db.ExecuteScalar(updSql, new[] { Param("@open_id", open_id), Param("@oper_id", oper.oper_id) });
                }

                // A token is issued for the operator before expired tokens are cleared. The method
                // returns true only on this path, since every failure throws instead.
                TokenHelper.AddToken(oper.oper_id, out token);
                TokenHelper.ClearExpiredToken();
                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("mima_b2b_Login()", e.ToString(), new string[] { oper_id, open_id });
                throw e;
            }
        }


        public void RemoveBind(string open_id, string oper_id)
        {
            // Sets is_bind to '0' only on a customer record ('C') that matches by number or by
            // mobile together with the given open_id. The open_id itself stays stored, and no
            // matching row is not an error.
            string sql = @"update bi_t_supcust_info set is_bind='0' 
            where supcust_flag='C' and (supcust_no=@oper_id or mobile=@oper_id) and open_id=@open_id ";
            Db.ExecuteScalar(sql, new[] { Param("@oper_id", oper_id), Param("@open_id", open_id) });
        }

        public customer GetInfo(string oper_id)
        {
            string sql = "select * from v_customer where cus_no=@cus_no";
            // The view row is returned as read, and the result is not checked for a missing
            // customer.
            customer mod = Db.ExecuteToModel<customer>(sql, new[] { Param("@cus_no", oper_id) });
            return mod;
        }

        public void UpdatePwd(string oper_id, string old_pwd, string oper_pwd)
        {
            string sqlOldPwd = @"select oper_pwd from sa_t_mobile_oper
            where oper_id=@oper_id ";
            // The stored password is compared exactly, with no hashing and case-sensitively,
            // against old_pwd. The new password is then stored exactly as given.
            string old_data_pwd = Db.ExecuteScalar(sqlOldPwd, new[] { Param("@oper_id", oper_id) })?.ToString();
            if (old_data_pwd != old_pwd)
                throw new RenritroException("原密码有误");

            string updSql = @"update sa_t_mobile_oper set oper_pwd=@oper_pwd
            where oper_id=@oper_id ";
            Db.ExecuteScalar(updSql, new[] { Param("@oper_pwd", oper_pwd), Param("@oper_id", oper_id) });
        }


        /// <summary>
        /// Creates or updates the customer's invoice data in tb_company and copies the bank name,
        /// account number and tax code to the supcust record. Both writes share one transaction.
        /// </summary>
        public void SaveCompany(string cus_no, string bank_user, string bank_name, string bank_no,
            string tax_code, string invoice_title)
        {
            try
            {
                Db.BeginTran();
                string sql = @"select * from tb_company where cus_no=@cus_no ";
                DataTable dt = Db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
                // An existing row is updated in place. Otherwise a new row is inserted, stamped
                // with the database time.
                if (dt != null && dt.Rows.Count > 0)
                {
                    string updSql = @"update tb_company
                    set bank_user=@bank_user,
                        bank_name=@bank_name,
                        bank_no=@bank_no,
                        tax_code=@tax_code,
                        invoice_title=@invoice_title
                    where cus_no = @cus_no";
                    Db.ExecuteScalar(updSql, new[]
                    {
                        Param("@bank_user", bank_user),
                        Param("@bank_name", bank_name),
                        Param("@bank_no", bank_no),
                        Param("@tax_code", tax_code),
                        Param("@invoice_title", invoice_title),
                        Param("@cus_no", cus_no)
                    });
                }
                else
                {
                    string insertSql = @"insert into tb_company(cus_no, bank_user, bank_name, bank_no, tax_code, invoice_title, create_time)
                    values (@cus_no, @bank_user, @bank_name, @bank_no, @tax_code, @invoice_title, getdate()) ";
                    Db.ExecuteScalar(insertSql, new[]
                    {
                        Param("@cus_no", cus_no),
                        Param("@bank_user", bank_user),
                        Param("@bank_name", bank_name),
                        Param("@bank_no", bank_no),
                        Param("@tax_code", tax_code),
                        Param("@invoice_title", invoice_title)
                    });
                }

                // The supcust columns are updated only for a customer record ('C'). If no such
                // record exists, the tb_company write is still committed.
                string updSqlCustomer = @"update bi_t_supcust_info
                set sup_acct_back=@bank_name,
                    sup_acct_no=@bank_no,
                    sup_tax_no=@tax_code
                where supcust_flag = 'C'
                  and supcust_no = @cus_no";
                Db.ExecuteScalar(updSqlCustomer, new[]
                {
                    Param("@bank_name", bank_name),
                    Param("@bank_no", bank_no),
                    Param("@tax_code", tax_code),
                    Param("@cus_no", cus_no)
                });
                Db.CommitTran();
            }
            catch (Exception)
            {
                // Any failure rolls back both the tb_company write and the supcust update before
                // the exception is rethrown. The finally block closes the connection on both
                // paths.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        public void GetCompany(string cus_no, out string bank_user, out string bank_name, out string bank_no,
            out string tax_code, out string invoice_title)
        {
            // All outputs start empty, so a customer without a tb_company row gets empty strings
            // instead of an error.
            bank_user = "";
            bank_name = "";
            bank_no = "";
            tax_code = "";
            invoice_title = "";
            string sql = @"select * from tb_company where cus_no=@cus_no ";
            DataTable dt = Db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
            if (dt != null && dt.Rows.Count > 0)
            {
                bank_user = dt.FirstOrDefault("bank_user");
                bank_name = dt.FirstOrDefault("bank_name");
                bank_no = dt.FirstOrDefault("bank_no");
                tax_code = dt.FirstOrDefault("tax_code");
                invoice_title = dt.FirstOrDefault("invoice_title");
            }
        }

        public void GetCusBalance(string cus_no, out decimal balance, out decimal credit_amt)
        {
            balance = 0M;
            credit_amt = 0M;
            // Each open flow row contributes pay_type × (sheet − paid − free), and rows that are
            // already settled are left out by the last condition. The sum is negated afterwards.
            // One row with pay_type 1, sheet 100, paid 30 and free 0 gives 70, which becomes a
            // balance of −70.
            string sqlBalance = @"select isnull(sum(a.pay_type*a.sheet_amount - a.pay_type*a.paid_amount - a.pay_type*a.free_money),0) as sum_money 
            from rp_t_accout_payrec_flow a 
            inner join bi_t_supcust_info b on a.supcust_no = b.supcust_no 
            where (a.supcust_flag = 'c') and b.supcust_flag = 'c' and a.supcust_no=@cus_no 
            and (a.pay_type * a.sheet_amount <> a.pay_type * (a.paid_amount + a.free_money )) ";
            DataTable dtBalance = Db.ExecuteToTable(sqlBalance, new[] { Param("@cus_no", cus_no) });
            if (dtBalance != null && dtBalance.Rows.Count > 0)
                balance = Conv.ToDecimal(dtBalance.FirstOrDefault("sum_money"));
            balance = 0 - balance;

            // credit_amt stays 0 when no customer record matches.
            string sqlCredit = @"select credit_amt from bi_t_supcust_info where supcust_flag = 'c' and supcust_no=@cus_no ";
            DataTable dtCredit = Db.ExecuteToTable(sqlCredit, new[] { Param("@cus_no", cus_no) });
            if (dtCredit != null && dtCredit.Rows.Count > 0)
                credit_amt = Conv.ToDecimal(dtCredit.FirstOrDefault("credit_amt"));
        }

        public DataTable GetGroupCusBalance(string cus_no)
        {
            // Only a head-office customer (is_branch '1') may read its group. An unknown customer
            // or a branch gets a plain Exception.
            string s = @"select supcust_no,isnull(is_branch,'0') is_branch,supcust_group 
            from bi_t_supcust_info 
            where supcust_no=@cus_no and supcust_flag='C' ";
            DataTable dt = Db.ExecuteToTable(s, new[] { Param("@cus_no", cus_no) });
            if (dt.Rows.Count == 0)
                throw new Exception("客户不存在");
            if (dt.FirstOrDefault("is_branch") != "1")
                throw new Exception("无总部权限");
            string group = dt.FirstOrDefault("supcust_group");
            // Lists every member of the group with its credit limit and negated open balance,
            // using the same formula as GetCusBalance. The left join keeps members that have no
            // open flows, and for them isnull turns the sum into 0.
            s = @"select b.supcust_no,b.sup_name,max(b.credit_amt) credit_amt,
            -1*isnull(sum(a.pay_type*a.sheet_amount - a.pay_type*a.paid_amount - a.pay_type*a.free_money),0) as sum_money 
            from bi_t_supcust_info b 
            left join (select * from rp_t_accout_payrec_flow where supcust_flag='c' 
            and (pay_type * sheet_amount <> pay_type * (paid_amount + free_money ))) a on a.supcust_no=b.supcust_no 
            where b.supcust_flag = 'c' and b.supcust_group=@group 
            group by b.supcust_no,b.sup_name ";
            return Db.ExecuteToTable(s, new[] { Param("@group", group) });
        }

        public DataTable GetCusList(string cus_no)
        {
            // Uses the same head-office check as GetGroupCusBalance, then lists the group's
            // customer numbers and names in number order.
            string s = @"select supcust_no,isnull(is_branch,'0') is_branch,supcust_group 
            from bi_t_supcust_info 
            where supcust_no=@cus_no and supcust_flag='C' ";
            DataTable dt = Db.ExecuteToTable(s, new[] { Param("@cus_no", cus_no) });
            if (dt.Rows.Count == 0)
                throw new Exception("客户不存在");
            if (dt.FirstOrDefault("is_branch") != "1")
                throw new Exception("无总部权限");
            string group = dt.FirstOrDefault("supcust_group");

            s = @"select supcust_no,sup_name from bi_t_supcust_info 
            where supcust_flag = 'C' and supcust_group=@group 
            order by supcust_no ";
            return Db.ExecuteToTable(s, new[] { Param("@group", group) });
        }


        public DataTable GetAllCusList(string keyword)
        {
            // The keyword may appear anywhere in the number and name joined together, so a keyword
            // that spans the end of the number and the start of the name also matches. A null
            // keyword becomes '' and matches every customer.
            string s = @"select supcust_no,sup_name from bi_t_supcust_info 
            where supcust_flag='C' and isnull(supcust_no,'') + isnull(sup_name,'') like '%' + @keyword + '%' ";
            return Db.ExecuteToTable(s, new[] { Param("@keyword", keyword) });
        }


        /// <summary>
        /// 获取充值优惠
        /// </summary>
        /// <param name="cus_no"></param>
        public DataTable GetRechargePcash(string cus_no)
        {
            // Returns only rows with is_stop '1' whose date range covers today, comparing dates as
            // yyyy-MM-dd text. If the customer has any recharge flow with status '1', nothing is
            // returned at all. The largest give_cash comes first.
            var sql = $@"select start_cash,
                       give_cash,
                       convert(varchar(10), start_date, 120) start_date,
                       convert(varchar(10), end_date, 120)   end_date,
                       is_stop
                from pos_t_vip_pcash
                where is_stop = '1'
                  and convert(varchar(10), start_date, 120) <= '{DateTime.Now:yyyy-MM-dd}'
                  and convert(varchar(10), end_date, 120) >= '{DateTime.Now:yyyy-MM-dd}'
                  and not exists(select 1 from tb_recharge_flow where cus_no = @cus_no and status = '1')
                order by give_cash desc ";
            return Db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
        }

        /// <summary>
        /// 获取充值记录
        /// </summary>
        /// <param name="cus_no"></param>
        public DataTable GetRechargeDetail(string cus_no)
        {
            // Lists recharges with status '1' from the last six months, newest first, with a null
            // give_amount read as 0.
            var sql =
                $@"select convert(varchar(10), create_date, 120) create_date, amount, isnull(give_amount, 0) give_amount
            from tb_recharge_flow
            where cus_no = @cus_no
              and status = '1'
              and convert(varchar(10), create_date, 120) >= '{DateTime.Now.AddMonths(-6):yyyy-MM-dd}'
            order by create_date desc";
            return Db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
        }

        public DataTable GetAccDetail(string cus_no)
        {
            // Each oper_type code is turned into a display label, and an unlisted code yields
            // null. Amounts are negated, and settle_money is new minus old with nulls read as 0,
            // then negated, so old 50 and new 80 give −30. Only flows from the last three months
            // are returned, newest first.
            var sql = $@"select (case
                        when a.oper_type = 'A' then '进货入库'
                        when a.oper_type = 'B' then '期初帐款'
                        when a.oper_type = 'P' then '结算标记'
                        when a.oper_type = 'F' then '退货出库'
                        when a.oper_type = 'E' then '赠送入库'
                        when a.oper_type = 'G' then '调拨'
                        when a.oper_type = 'GM' then '供应商费用或返点'
                        when a.oper_type = 'LY' then '联营商品结算'
                        when a.oper_type = 'BM' then '供应商费用收入'
                        when a.oper_type = 'CM' then '客户费用'
                        when a.oper_type = 'I' then '销售'
                        when a.oper_type = 'D' then '销售退货' end)           as pay_type,
                   a.voucher_no,
                   convert(varchar(10), a.oper_date, 120)                    oper_date,
                   -1 * a.old_money                                       as old_money,
                   -1 * a.new_money                                       as new_money,
                   -1 * (isnull(a.new_money, 0) - isnull(a.old_money, 0)) as settle_money
            from rp_t_supcust_cash_flow a
                     left outer join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where (oper_money <> 0 or free_money <> 0)
              and b.supcust_flag = 'c'
              and a.supcust_flag = 'c'
              And convert(varchar(10), a.oper_date, 120) >= '{DateTime.Now.AddMonths(-3):yyyy-MM-dd}'
              And a.supcust_no = @cus_no
            order by a.oper_date desc";
            return Db.ExecuteToTable(sql, new[] { Param("@cus_no", cus_no) });
        }


        public void SendVerCode(string cus_no)
        {
            string sql = "select isnull(mobile,'') as mobile from v_customer where cus_no=@cus_no ";
            string mobile = Db.ExecuteScalar(sql, new[] { Param("@cus_no", cus_no) })?.ToString();
            // A customer without a mobile gets no code stored and no message sent, and no error is
            // raised.
            if (!string.IsNullOrWhiteSpace(mobile))
            {
                var bytes = new byte[4];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(bytes);
                }
                // Four random bytes, read as an unsigned number, are reduced modulo 999998 and
                // shifted up by one. This gives a value from 1 to 999998, padded to six digits, so
                // 41 becomes "000042".
                string random = (1 + BitConverter.ToUInt32(bytes, 0) % 999998).ToString().PadLeft(6, '0');
                // The expiry time is formatted from the server clock as thirty minutes ahead,
                // matching the 30 minutes passed to the SMS sender. The code is stored with stype
                // '02', and the column is named moblie as it stands.
                string insertSql = $@"insert into bi_sms_code(stype,moblie,sms_code,create_time,disable_time) 
                values('02',@mobile,@sms_code,getdate(),'{DateTime.Now.AddMinutes(30)}') ";
                Db.ExecuteScalar(insertSql, new[] { Param("@mobile", mobile), Param("@sms_code", random) });
                var sms = new SmsService();
                sms.Send_Ver_Code_Msg(mobile, random, 30);
            }
        }


        /// <summary>
        /// 校验验证码
        /// </summary>
        /// <param name="cus_no"></param>
        /// <param name="ver_code"></param>
        public bool CheckVerCode(string cus_no, string ver_code)
        {
            // Any unexpired code stored for the customer's mobile matches, whatever its stype. A
            // customer without a mobile raises a RenritroException instead of returning false.
            string sql = @"select isnull(mobile,'') as mobile 
            from v_customer 
            where cus_no=@cus_no ";
            string mobile = Db.ExecuteScalar(sql, new[] { Param("@cus_no", cus_no) })?.ToString();
            if (!string.IsNullOrWhiteSpace(mobile))
            {
                string checkSql = @"select 1 
                from bi_sms_code
                where moblie=@mobile and sms_code=@sms_code and disable_time>getdate() ";
                DataTable dt = Db.ExecuteToTable(checkSql, new[] { Param("@mobile", mobile), Param("@sms_code", ver_code) });
                return dt.Rows.Count > 0;
            }
            else
            {
                throw new RenritroException("账号状态异常");
            }
        }
    }
}
