/*
 * Handles stored-value recharges for a customer. Recharge creates a flow number, picks a bonus
 * amount from the customer's recharge tiers, writes a status-0 row to tb_recharge_flow and then
 * asks the payment service for a task number. RechargeSuccess and RechargeFail first confirm that
 * the flow exists and then hand the status change to RechargeDAL. SelctyByFlowNo reads one flow
 * row back as a recharge_flow.
 */
using Db;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Api.Model.b2b;
using Db.DbModels;
using Api.Helper.Exceptions;
using Api.BLL.b2b.DAL_N;
using Api.Helper;
using Newtonsoft.Json;

namespace Api.BLL.b2b
{
    public class ValueCardService
    {
        private readonly DBContext Db;
        public ValueCardService(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary>
        /// A null value is sent as an empty string rather than DBNull.
        /// </summary>
        private static IDbDataParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Builds a 16-digit number from a two-digit year, a three-digit day of year, a five-digit
        /// minute of day and a six-digit random part. For example, day 45 at minute 615 with random
        /// 42 gives yy + "045" + "00615" + "000042". Random.Next(1, 999999) excludes its upper
        /// bound, so the random part ranges from 1 to 999998.
        /// </summary>
        private string CreateOrdId()
        {
            var y = DateTime.Now.Year.ToString().Substring(2);//年后两位
            var d = DateTime.Now.DayOfYear.ToString().PadLeft(3, '0');//当年中的第几天（如：4月11日：101）
            var t = Math.Floor(DateTime.Now.TimeOfDay.TotalMinutes).ToString().PadLeft(5, '0');//当天的第几分钟
            Random rm = new Random();
            var w = rm.Next(1, 999999).ToString().PadLeft(6, '0');//随机六位数
            var no = y + d + t + w;
            return no;
        }

        /// <summary>
        /// 客户充值下预订单
        /// </summary>
        /// <param name="open_id"></param>
        /// <param name="cus_no"></param>
        /// <param name="amount"></param>
        public void Recharge(string open_id, string cus_no, decimal amount, out string no, out string task_no, out string appid)
        {
            recharge_flow recharge = new recharge_flow();
            no = CreateOrdId();
            recharge.flow_no = no;
            recharge.openid = open_id;
            recharge.create_date = DateTime.Now;
            recharge.amount = amount;
            recharge.cus_no = cus_no;

            //查出该客户等不同赠送
            decimal give_cash = 0;
            var bll = new CustomerService(Db);
            var dt = bll.GetRechargePcash(cus_no);

            // Tiers are scanned in the order GetRechargePcash returns them, and the first one with
            // start_cash at or below the amount wins. With rows (500→50, 100→5) and an amount of
            // 300, the bonus is 5. With no matching tier, the bonus stays 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    //大于等于开始金额
                    if (amount >= Conv.ToDecimal(dr["start_cash"].ToString()))
                    {
                        //赠送金额
                        give_cash = Conv.ToDecimal(dr["give_cash"].ToString());
                        //满足一个条件赠送金额即可跳出
                        break;
                    }
                }
            }
            recharge.give_amount = give_cash;


            // The flow row is written before the payment request, with no transaction around them,
            // so it stays at status "0" if the payment call fails.
            string sql = $@"insert into tb_recharge_flow (flow_no,openid,cus_no,amount,give_amount,create_date,status,tran_type) 
            values ('{recharge.flow_no}',@openid,@cus_no,'{recharge.amount}','{recharge.give_amount}','{recharge.create_date}','0','0') ";
            Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@openid", recharge.openid), Param("@cus_no", recharge.cus_no) });

            var wxapp = new wxapp2(Db);
            // The amount is sent in the smallest currency unit as a whole number. For example,
            // 12.34 becomes "1234".
            var obj = new { wxapp.appid, wxapp.secret, wxapp.mcid, wxapp.key, attach = "CommonGoods", notify_url_base = Appsetting.Pay_notify_url, tran_no = no, tot_amount = (amount * 100).ToString("0"), tran_type = "JSAPI", openid = open_id };
            var json1 = RenritroRequest.Post(Appsetting.Wxsvr + "/wx_pay?t=create_task", JsonConvert.SerializeObject(obj));
            var json = new ReadContextByJson(json1);
            // Any errId other than "0" is raised with the service's errMsg, and no task_no is
            // returned.
            if (json.Read("errId") != "0")
            {
                throw new RenritroException(json.Read("errMsg"));
            }
            task_no = json.Read("task_no");
            appid = wxapp.appid;
        }
        public void RechargeFail(string flow_no)
        {
            // Rejects unknown flow numbers before any status change, so only existing flows can be
            // marked failed.
            var bll = new RechargeDAL(Db);

            var recharge = bll.SelectByNo(flow_no);
            if (recharge == null)
            {
                throw new Exception("非法支付流水编号！");
            }
            bll.RechargeFail(flow_no);
        }

        public void RechargeSuccess(string flow_no)
        {
            var bll = new RechargeDAL(Db);

            // Rejects unknown flow numbers before any status change, so only existing flows can be
            // marked successful.
            var recharge = bll.SelectByNo(flow_no);
            if (recharge == null)
            {
                throw new Exception("非法支付流水编号！");
            }
            bll.RechargeSuccess(flow_no);
        }

        /// <summary>
        /// 根据支付流水编号，查询充值信息
        /// </summary>
        /// <param name="flow_no"></param>
        /// <returns></returns>
        public recharge_flow SelctyByFlowNo(string flow_no)
        {
            // Returns whatever ExecuteToModel yields for the first matching row. A missing flow is
            // passed on to the caller unchanged.
            string sql = "select * from tb_recharge_flow where flow_no = @flow_no";
            recharge_flow recharge = Db.ExecuteToModel<recharge_flow>(sql, new IDbDataParameter[] { Param("@flow_no", flow_no) });
            return recharge;
        }
    }
}
