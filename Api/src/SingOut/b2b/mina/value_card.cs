/*
 * Starts a stored-value card recharge for an open_id and customer number, and marks a recharge as
 * succeeded or failed by its flow_no, all through ValueCardService.
 */
using Api.BLL.b2b;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using System;

namespace Api.SingOut.b2b.mina
{
    public class value_card:BaseService
    {
        private readonly ValueCardService bll;
        public value_card()
        {
            this.bll = new ValueCardService(this.GetDBContext());
        }
        [NotNull]
        public void recharge(String open_id, decimal amount, String cus_no)
        {
            // Zero and negative amounts are rejected before Recharge is called, so 0 or -5 fail
            // while 0.01 passes.
            if (amount <= 0)
            {
                throw new RenritroException("充值金额不正确");
            }
            String flow_no, task_no, appid;
            // Recharge fills the flow number, task number and appid. flow_no is the value the two
            // follow-up methods take.
            this.bll.Recharge(open_id, cus_no, amount, out flow_no, out task_no, out appid);
            this.Sing("flow_no", flow_no);
            this.Sing("task_no", task_no);
            this.Sing("appid", appid);
        }
        /// <summary>
        /// 充值成功
        /// </summary>
        [NotNull]
        public void recharge_success(String flow_no)
        {
            this.bll.SelctyByFlowNo(flow_no);
        }
        /// <summary>
        /// 充值失败
        /// </summary>
        [NotNull]
        public void recharge_fail(String flow_no)
        {
            this.bll.RechargeFail(flow_no);
        }
    }
}
