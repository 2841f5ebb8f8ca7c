/*
 * Confirms or fails online recharge flows in tb_recharge_flow and, on confirmation, posts the
 * credited money into the customer fee sheets. RechargeSuccess opens a transaction on the shared
 * DBContext, marks the flow paid, reads back its customer and amounts, and hands them to
 * WriteToPosFlow. WriteToPosFlow reads the customer's balance, takes sheet numbers from the HM
 * counter, and writes a master row, a detail row and an approval update for the recharge, plus a
 * second such set when there is a bonus. Any exception rolls the whole sequence back, and the
 * connection is closed on every path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Db.DbModels;
using Db;
using Api.Helper;
using Api.Model.b2b;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   RechargeDAL 的摘要说明
    /// </summary>
    public class RechargeDAL
    {

        /// <summary>
        /// Shared by every method here; because RechargeSuccess calls BeginTran on it, SelectByNo,
        /// GetBalance, GetNewOrderCode and the inserts in WriteToPosFlow are issued through the
        /// same context inside that transaction.
        /// </summary>
        private readonly DBContext Db;

        public RechargeDAL(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary>
        /// 充值失败
        /// </summary>
        /// <param name="flow_no"></param>
        public void RechargeFail(string flow_no)
        {

            // Sets status '0' whatever the current status is; no transaction is opened and no fee
            // sheets are touched.
            string sql = "update tb_recharge_flow set status = '0' where flow_no = @flow_no ";
            Db.ExecuteScalar(sql, new IDbDataParameter[] { new SqlParameter("@flow_no", flow_no ?? "") });
        }

        /// <summary>
        /// 充值成功
        /// </summary>
        /// <param name="flow_no"></param>
        public void RechargeSuccess(string flow_no)
        {
            try
            {
                Db.BeginTran();


                #region UPDATE recharge_flow
                {
                    // Status is flipped to '1' before the read below, because that read only
                    // accepts rows with status '1'. A flow already at '1' has been credited: a
                    // repeated notification changes no row and posts nothing again.
                    string sql = "update tb_recharge_flow set status = '1' where flow_no = @flow_no and isnull(status, '') <> '1'; select @@rowcount";
                    // Zero changed rows has two causes. Either the flow is already '1', and the
                    // already-confirmed exception is thrown, or no such flow exists, and
                    // SelectByNo returns null so the read below throws the not-found exception.
                    // The && means SelectByNo runs only when nothing changed.
                    if (Conv.ToInt(Db.ExecuteScalar(sql, new IDbDataParameter[] { new SqlParameter("@flow_no", flow_no ?? "") })) == 0
                        && SelectByNo(flow_no) != null)
                        throw new Helper.Exceptions.RenritroException("该充值已确认支付");
                }
                #endregion


                #region 查询充值金额
                var cus_no = "";
                decimal amount = 0;
                decimal give_amount = 0;
                var create_date = "";
                {
                    string sql = @"select cus_no,
                       isnull(amount, 0)                  amount,
                       isnull(give_amount, 0)             give_amount,
                       convert(varchar, create_date, 120) create_date
                from tb_recharge_flow
                where flow_no = @flow_no
                  and status = '1'";
                    var dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@flow_no", flow_no ?? "") });
                    if (dt.Any())
                    {
                        cus_no = dt.FirstOrDefault("cus_no");
                        // The query's isnull turns a missing amount or bonus into 0, so a flow
                        // with no bonus later skips the bonus sheet.
                        amount = Conv.ToDecimal(dt.FirstOrDefault("amount"));
                        give_amount = Conv.ToDecimal(dt.FirstOrDefault("give_amount"));
                        create_date = dt.FirstOrDefault("create_date");
                    }
                    else
                    {
                        throw new Exception("充值流水[" + flow_no + "] 不存在");
                    }
                }
                #endregion


                #region WriteToPosFlow
                {
                    WriteToPosFlow(cus_no, flow_no, amount, give_amount);
                }
                #endregion


                Db.CommitTran();
            }
            catch (Exception)
            {
                // The rollback undoes the status flip and every sheet already written; throw;
                // rethrows the same exception with its stack, so callers also see the
                // already-confirmed case.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// RechargeSuccess takes a null result to mean that no flow row exists.
        /// </summary>
        public recharge_flow SelectByNo(string flow_no)
        {
            string sql = @"select * from tb_recharge_flow where flow_no = @flow_no ";
            var model = Db.ExecuteToModel<recharge_flow>(sql, new IDbDataParameter[] { new SqlParameter("@flow_no", flow_no ?? "") });
            return model;
        }

        private string GetNewOrderCode()
        {
            // The row stays locked until the transaction ends, so two confirmations don't read the same value.
            string sql = "select sheet_value from sys_t_sheet_no with(updlock) where sheet_id='HM'";
            object index_obj = Db.ExecuteScalar(sql);
            // With no HM counter row, this returns an empty string and writes nothing, so the
            // sheets built from it get an empty sheet_no.
            if (index_obj == null || index_obj == DBNull.Value) return "";
            int index = 0;
            int.TryParse(index_obj.ToString(), out index);
            // An unparsable value leaves 0, which becomes 1. The counter wraps: a stored 9999
            // becomes 10000 and then 1.
            index++;
            if (index > 9999)
                index = 1;
            sql = "update sys_t_sheet_no set sheet_value=" + index + " where sheet_id='HM'";  //单据前缀改为"HM"
            Db.ExecuteScalar(sql);
            // HM, then 00, then the six-digit yyMMdd date, then the counter padded to four digits;
            // a stored 41 gives a 14-character code ending in 0042.
            return "HM" + "00" + DateTime.Now.ToString("yyMMdd") + index.ToString().PadLeft(4, '0');
        }

        /// <summary>
		/// 得到客户积分余额(应收余额：正数为客户欠款，负数为客户预交款；记录积分)[客户用积分折扣，未付款]
		/// </summary>
		/// <param name="cus_no">客户编号</param>
		/// <returns></returns>
		private decimal GetBalance(string cus_no)
        {
            // Adds pay_type times the still-open amount (sheet_amount minus paid_amount minus
            // free_money) over the customer's unsettled rows; the join counts only customers
            // present in bi_t_supcust_info with flag 'c'.
            string sSql = @"select isnull(sum(a.pay_type * a.sheet_amount - a.pay_type * a.paid_amount - a.pay_type * a.free_money), 0) as sum_money
            from rp_t_accout_payrec_flow a
                     inner join bi_t_supcust_info b on a.supcust_no = b.supcust_no
            where (a.supcust_flag = 'c')
              and b.supcust_flag = 'c'
              and a.supcust_no = @cus_no
              and (a.pay_type * a.sheet_amount <> a.pay_type * (a.paid_amount + a.free_money)) ";
            var dt = Db.ExecuteToTable(sSql, new IDbDataParameter[] { new SqlParameter("@cus_no", cus_no ?? "") });
            decimal dTmp = 0;
            // An empty or unreadable sum leaves 0. The sign is flipped on return, so a sum of -150
            // returns 150.
            decimal.TryParse(dt.FirstOrDefault("sum_money"), out dTmp);
            return -dTmp;
        }

        private void WriteToPosFlow(string cus_no, string ori_ord_id, decimal amount, decimal give_amount)
        {
            // Read once, before any sheet is written, and reused for both sheets.
            decimal balance = GetBalance(cus_no);

            #region 充值

            // The master is inserted unapproved, then its detail row is added, then the update
            // below approves it; num3 carries the balance before this recharge.
            rp_t_supcust_fy_master newFy = new rp_t_supcust_fy_master
            {
                sheet_no = GetNewOrderCode(),
                supcust_no = cus_no,//对应客户
                supcust_flag = "C",//1 应收 P 应付
                pay_type = "-",//类型
                pay_date = DateTime.Now,//签收日期
                old_no = ori_ord_id,
                oper_id = "1001",//系统账号
                oper_date = DateTime.Now,
                approve_flag = "0",
                approve_man = "",
                approve_date = DateTime.MinValue,
                is_payed = "0",
                sale_man = "",
                branch_no = "0001",
                cm_branch = "00",
                other1 = "线上充值" + amount.ToString() + "",
                other2 = "",
                other3 = "",
                num1 = 0,
                num2 = 0,
                num3 = balance,
                total_amount = 0,//应收金额
                paid_amount = 0,//已转金额
                pay_way = "",//支付方式
                pay_name = "",//会计科目
            };
            Db.Insert(newFy);

            int NewFlowId = 1;

            // One more than the largest flow id in the whole detail table; isnull makes an empty
            // table start at 1.
            string snflow_id = "select isnull(max(flow_id),0)+1 as flow_id from rp_t_supcust_fy_detail ";

            DataTable dtflow_id = Db.ExecuteToTable(snflow_id);

            if (dtflow_id.Rows.Count > 0) NewFlowId = Conv.ToInt(dtflow_id.Rows[0]["flow_id"]);

            rp_t_supcust_fy_detail newFyDetail = new rp_t_supcust_fy_detail
            {
                sheet_no = newFy.sheet_no,
                flow_id = NewFlowId,
                kk_cash = amount,
                other1 = "",
                other2 = "",
                other3 = "",
                num1 = 0,
                num2 = 0,
                num3 = 0,

            };
            Db.Insert(newFyDetail);

            newFy.approve_flag = "1";
            newFy.approve_man = "1001";
            newFy.approve_date = DateTime.Now;
            Db.Update(newFy, "sheet_no", "approve_flag,approve_man,approve_date");
            #endregion
            #region 赠送
            // The bonus is posted as its own sheet with its own number; a zero or negative
            // give_amount writes nothing more.
            if (give_amount > 0)
            {
                var ori_no = newFy.sheet_no;
                // num3 is the balance after the recharge sheet. With balance 50, amount 100 and
                // bonus 20, the first sheet records 50 and this one 150; other1 names the recharge
                // sheet's number.
                rp_t_supcust_fy_master newGiveFy = new rp_t_supcust_fy_master
                {
                    sheet_no = GetNewOrderCode(),
                    supcust_no = cus_no,//对应客户
                    supcust_flag = "C",//1 应收 P 应付
                    pay_type = "-",//类型
                    pay_date = DateTime.Now,//签收日期
                    old_no = ori_ord_id,
                    oper_id = "1001",//系统账号
                    oper_date = DateTime.Now,
                    approve_flag = "0",
                    approve_man = "",
                    approve_date = DateTime.MinValue,
                    is_payed = "0",
                    sale_man = "",
                    branch_no = "0001",
                    cm_branch = "00",
                    other1 = ori_no + "充值" + amount.ToString() + "赠送" + give_amount.ToString(),
                    other2 = "",
                    other3 = "",
                    num1 = 0,
                    num2 = 0,
                    num3 = balance + amount,
                    total_amount = 0,//应收金额
                    paid_amount = 0,//已转金额
                    pay_way = "",//支付方式
                    pay_name = "",//会计科目
                };
                Db.Insert(newGiveFy);

                NewFlowId = 2;

                snflow_id = "select isnull(max(flow_id),0)+1 as flow_id from rp_t_supcust_fy_detail ";

                dtflow_id = Db.ExecuteToTable(snflow_id);

                if (dtflow_id.Rows.Count > 0) NewFlowId = Conv.ToInt(dtflow_id.Rows[0]["flow_id"]);

                rp_t_supcust_fy_detail newGiveFyDetail = new rp_t_supcust_fy_detail
                {
                    sheet_no = newGiveFy.sheet_no,
                    flow_id = NewFlowId,
                    kk_cash = give_amount,
                    other1 = "",
                    other2 = "",
                    other3 = "",
                    num1 = 0,
                    num2 = 0,
                    num3 = 0,
                };
                Db.Insert(newGiveFyDetail);

                newGiveFy.approve_flag = "1";
                newGiveFy.approve_man = "1001";
                newGiveFy.approve_date = DateTime.Now;
                Db.Update(newGiveFy, "sheet_no", "approve_flag,approve_man,approve_date");
            }
            #endregion
        }

    }
}
