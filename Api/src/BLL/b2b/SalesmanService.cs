/*
 * Handles sales staff accounts: it finds a salesman by WeChat openid, logs in by salesman id or
 * mobile with a password and records the binding, unbinds, changes passwords, registers customers
 * under a salesman, lists them, and issues and checks SMS codes. Every method works through the
 * one DBContext given to the constructor. CreateCustomer is the only method that opens a
 * transaction and closes the connection itself. SendVerCode and CheckVerCode share the bi_sms_code
 * table, looking codes up by the salesman's mobile.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Sales staff WeChat binding, login, customer registration, password change and SMS
    /// verification codes.
    /// </summary>
    public class SalesmanService
    {

        /// <summary>
        /// Kept for the service's lifetime; only CreateCustomer wraps its statements in a
        /// transaction and closes the connection, while the other methods run single statements.
        /// </summary>
        readonly DBContext Db;

        public SalesmanService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// 查询绑定
        /// </summary>
        public void VerifyBind(string open_id,out string login_status,out string card_id,out string vip_pass)
        {
            // The isnull defaults make a missing password read as an empty string and a missing
            // is_bind read as "0".
            string sql = @"select salesman_id, isnull(salesman_pwd, '') salesman_pwd, isnull(is_bind, '0') is_bind, status
            from v_salesman
            where wx_openid = @open_id";
            // A null open_id is sent as an empty string, so it can only match rows whose wx_openid
            // is empty.
            DataTable dtVip = Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@open_id", open_id ?? "") });

            // These are the results for an openid with no matching salesman: not bound, with empty
            // id and password.
            login_status = "0";
            card_id = "";
            vip_pass = "";
            if (ValueHelper.Any(dtVip))
            {
                login_status = ValueHelper.FirstOrDefault(dtVip, "is_bind");

                // A bound account whose status is not "1" is refused.
                if (login_status == "1" && ValueHelper.FirstOrDefault(dtVip, "status") != "1")
                {
                    throw new RenritroException(RestType.RestError, "账号异常！");
                }

                // The password and id are returned even when the account is not bound; the status
                // check applies only to bound accounts, so is_bind "0" with status "2" returns
                // normally.
                vip_pass = ValueHelper.FirstOrDefault(dtVip, "salesman_pwd");
                card_id = ValueHelper.FirstOrDefault(dtVip, "salesman_id");
            }
        }

        /// <summary>
        /// 登录绑定
        /// </summary>
        public void Login(string open_id,string card_id, string vip_pass, string is_bind, out string salesman_id)
        {
            salesman_id = "";

            // card_id matches either the salesman id or the mobile, and the password is compared
            // after both sides are upper-cased, so "abc1" and "ABC1" match.
            string sql = @"select salesman_id,status 
            from v_salesman 
            where (salesman_id=@card_id or mobile=@card_id) and upper(isnull(salesman_pwd,''))=@vip_pass ";
            // vip_pass must not be null, because ToUpper is called on it directly, unlike card_id,
            // which falls back to an empty string.
            DataTable dtVip = Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@card_id", card_id ?? ""),
                new SqlParameter("@vip_pass", vip_pass.ToUpper())
            });

            if (ValueHelper.Any(dtVip))
            {
                // An inactive account throws here, before any binding is written.
                if (ValueHelper.FirstOrDefault(dtVip, "status") != "1")
                {
                    throw new RenritroException(RestType.RestError, "账号异常！");
                }

                salesman_id = ValueHelper.FirstOrDefault(dtVip, "salesman_id");

                // Binding is written only after a successful match; failed credentials leave
                // salesman_id empty and change nothing.
                sql = @"update bi_t_people_info set is_bind=@is_bind,openid=@open_id,update_time=getdate() 
                where oper_id=@salesman_id ";
                // ExecuteScalar runs the update and its result is ignored; is_bind is stored as
                // the caller passes it.
                Db.ExecuteScalar(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@is_bind", is_bind ?? ""),
                    new SqlParameter("@open_id", open_id ?? ""),
                    new SqlParameter("@salesman_id", salesman_id ?? "")
                });
            }
        }

        /// <summary>
        /// 登出绑定
        /// </summary>
        public void RemoveBind(string open_id, string card_id)
        {
            // Only is_bind and update_time change; the stored openid is left in place.
            string sql = @"update bi_t_people_info set is_bind='0',update_time=getdate() 
            where oper_id=@card_id ";
            Db.ExecuteScalar(sql, new IDbDataParameter[] { new SqlParameter("@card_id", card_id ?? "") });
        }

        /// <summary>
        /// 创建客户
        /// </summary>
        public void CreateCustomer(
            string cus_name, string cus_tel, string cus_mobile,
            string cus_idcard, string cus_area,
            string contact_addr, string detail_addr,
            string cus_email, string remark, string attach_img, 
            string salesman_id)
        {
            // cus_idcard must not be null and must be 15 or 18 characters, each length checked by
            // its own rule.
            if (cus_idcard.Length != 15 && cus_idcard.Length != 18)
            {
                throw new RenritroException("身份证号错误：" + cus_idcard);
            }
            // The length check above guarantees that exactly one of the two ID card checks
            // applies.
            if (cus_idcard.Length == 15 && !IDCardHelper.CheckIDCard15(cus_idcard))
            {
                throw new RenritroException("身份证号错误：" + cus_idcard);
            }
            if (cus_idcard.Length == 18 && !IDCardHelper.CheckIDCard18(cus_idcard))
            {
                throw new RenritroException("身份证号错误：" + cus_idcard);
            }
            // A null mobile counts as length 0 and is rejected, so later uses of cus_mobile can
            // assume it is non-null; "12345" is also rejected.
            if ((cus_mobile ?? "").Length < 6)
            {
                throw new RenritroException("手机号错误：" + cus_mobile);
            }


            try
            {
                // The duplicate check, the delete and the insert run in one transaction, and the
                // connection is closed whatever the outcome.
                Db.BeginTran();
                // One query catches a clash on either the mobile or the ID card.
                string sql = @"select * from tb_customer 
                where (mobile=@mobile or cus_idcard=@cus_idcard) ";
                DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@mobile", cus_mobile ?? ""),
                    new SqlParameter("@cus_idcard", cus_idcard)
                });
                // An existing mobile or ID card blocks registration unless every such record has
                // status "2"; such records are deleted and replaced.
                if (dt.Select("isnull(status, '') <> '2'").Length > 0)
                {
                    // This plain Exception is caught below, which rolls back and rethrows it
                    // unchanged.
                    throw new Exception("手机或者身份证已注册");
                }
                // Every row still in dt has status '2' here; this check only decides whether there
                // is anything to delete.
                if (ValueHelper.Any(dt))
                {
                    sql = @"delete from tb_customer 
                    where (mobile=@mobile or cus_idcard=@cus_idcard) and status='2' ";
                    Db.ExecuteScalar(sql, new IDbDataParameter[]
                    {
                        new SqlParameter("@mobile", cus_mobile ?? ""),
                        new SqlParameter("@cus_idcard", cus_idcard)
                    });
                }
                // New customers start with level '0', status '0', msg_hand '0', empty sex and
                // settle type, and an end date fixed at 2099-01-01.
                sql = @"insert into tb_customer( cus_no, cus_pwd, cus_level, cus_start_date, cus_end_date, cus_name, cus_tel, mobile, cus_sex
                       , cus_idcard, cus_area
                       , contact_address, detail_address, cus_email, remark, settle_type, salesman_id, status, img_url
                       , create_time, msg_hand)
                values ( @cus_no, @cus_pwd, '0', @cus_start_date
                       , @cus_end_date, @cus_name, @cus_tel, @mobile, ''
                       , @cus_idcard, @cus_area
                       , @contact_addr, @detail_addr, @cus_email, @remark, '', @salesman_id, '0', @img_url
                       , getdate()
                       , '0')";
                // The mobile number is the customer number, and the initial password is MD5 of its
                // last six digits, so it must be at least 6 characters.
                Db.ExecuteScalar(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@cus_no", cus_mobile),
                    new SqlParameter("@cus_pwd", MD5Helper.ToMD5(cus_mobile.Substring(cus_mobile.Length - 6))),
                    new SqlParameter("@cus_start_date", DateTime.Now),
                    new SqlParameter("@cus_end_date", Convert.ToDateTime("2099-01-01")),
                    new SqlParameter("@cus_name", cus_name ?? ""),
                    new SqlParameter("@cus_tel", cus_tel ?? ""),
                    new SqlParameter("@mobile", cus_mobile),
                    new SqlParameter("@cus_idcard", cus_idcard),
                    new SqlParameter("@cus_area", cus_area ?? ""),
                    new SqlParameter("@contact_addr", contact_addr ?? ""),
                    new SqlParameter("@detail_addr", detail_addr ?? ""),
                    new SqlParameter("@cus_email", cus_email ?? ""),
                    new SqlParameter("@remark", remark ?? ""),
                    new SqlParameter("@salesman_id", salesman_id ?? ""),
                    new SqlParameter("@img_url", attach_img ?? "")
                });
                // The commit comes only after the insert, so the delete and the insert take effect
                // together.
                Db.CommitTran();
            }
            catch (Exception)
            {
                // A rollback also undoes the delete, so status-'2' records survive a failed
                // insert.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                // The connection is closed after either a commit or a rollback.
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public void UpdatePwd(string card_id, string card_pwd)
        {
            // Changing the password also clears the binding, so the account must log in again.
            string sql = @"update bi_t_people_info set pwd=@card_pwd,is_bind='0',update_time=getdate() 
            where oper_id=@card_id ";
            // card_pwd is stored exactly as given; no hashing or case change happens here.
            Db.ExecuteScalar(sql, new IDbDataParameter[]
            {
                new SqlParameter("@card_pwd", card_pwd ?? ""),
                new SqlParameter("@card_id", card_id ?? "")
            });
        }


        /// <summary>
        /// 业务员客户列表
        /// </summary>
        public DataTable GetCusList(string salesman_id)
        {
            // Returns every column of v_customer, or an empty table when the salesman has no
            // customers.
            string sql = @"select * from v_customer where salesman_id=@salesman_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@salesman_id", salesman_id ?? "") });
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public void SendVerCode(string salesman_id)
        {
            string sql = @"select isnull(mobile,'') as mobile from v_salesman where salesman_id=@salesman_id";
            // Nothing is sent when the salesman has no mobile number.
            string mobile = Db.ExecuteScalar(sql, new IDbDataParameter[] { new SqlParameter("@salesman_id", salesman_id ?? "") })?.ToString();
            if (!string.IsNullOrWhiteSpace(mobile))
            {
                // The code is padded to 6 digits, so 4821 becomes "004821".
                string code = NextVerCode().ToString().PadLeft(6, '0');

                // The code expires after 30 minutes; that time is written into the SQL as
                // local-format text.
                sql = $@"insert into bi_sms_code(stype,moblie,sms_code,create_time,disable_time) 
                values('02',@mobile,@code,getdate(),'{DateTime.Now.AddMinutes(30)}') ";
                // The code is stored with stype '02' before the SMS goes out, so it can be checked
                // even if delivery fails.
                Db.ExecuteScalar(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@mobile", mobile),
                    new SqlParameter("@code", code)
                });

                var sms_ser = new SmsService();
                // The 30 passed here matches the 30-minute expiry written to disable_time above.
                sms_ser.Send_Ver_Code_Msg(mobile, code, 30);
            }
        }

        /// <summary>
        /// True when an unexpired code matches for the salesman's mobile. Earlier codes stay valid
        /// until they expire.
        /// </summary>
        public bool CheckVerCode(string salesman_id, string ver_code)
        {
            string sql = @"select isnull(mobile,'') as mobile 
            from v_salesman where salesman_id=@salesman_id ";
            string mobile = Db.ExecuteScalar(sql, new IDbDataParameter[] { new SqlParameter("@salesman_id", salesman_id ?? "") })?.ToString();
            // Unlike SendVerCode, which silently skips, a missing mobile is an error here.
            if (string.IsNullOrWhiteSpace(mobile))
            {
                throw new RenritroException("账号状态异常");
            }
            // Codes are matched by mobile and expiry only, not by stype or salesman, so any
            // unexpired code stored for that mobile passes.
            sql = @"select 1 from bi_sms_code 
            where moblie=@mobile and sms_code=@ver_code and disable_time>getdate() ";
            DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@mobile", mobile),
                new SqlParameter("@ver_code", ver_code ?? "")
            });

            // Duplicate matching rows still give true; only the presence of a row matters.
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Draws the code from a cryptographic random source rather than System.Random.
        /// </summary>
        private static int NextVerCode()
        {
            // Four bytes fill exactly one UInt32 for BitConverter.
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Worked example: if the bytes read as 1999997, then 1999997 % 999998 = 1, so the
                // result is 2 and SendVerCode sends "000002".
                rng.GetBytes(buffer);
            }
            // The result is in the range 1 to 999998.
            return 1 + (int)(BitConverter.ToUInt32(buffer, 0) % 999998);
        }
    }
}
