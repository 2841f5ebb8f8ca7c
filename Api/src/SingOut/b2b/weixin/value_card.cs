/*
 * Starts a stored-value card recharge and records its outcome by flow number. recharge returns the
 * flow_no, task_no and appid produced by ValueCardService, and the success and fail calls each
 * take a flow_no.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 储值卡
    /// </summary>
    public class value_card : BaseService
    {
        private readonly ValueCardService bll;

        public value_card()
        {
            bll = new ValueCardService(GetDBContext());
        }
        /// <summary>
        /// 申请充值
        /// </summary>
        /// <param name="open_id"></param>
        /// <param name="amount"></param>
        /// <param name="cus_no"></param>
        [NotNull]
        public void recharge(string open_id, decimal amount, string cus_no)
        {
            // Zero or negative amounts are rejected before ValueCardService is reached, so 0 or -5
            // throws while 0.01 passes.
            if (amount <= 0) throw new RenritroException("充值金额不正确");

            string flow_no, task_no, appid;

            // ValueCardService takes cus_no before amount, the reverse of this method's parameter
            // order.
            bll.Recharge(open_id, cus_no, amount, out flow_no, out task_no, out appid);
            Sing("flow_no", flow_no);
            Sing("task_no", task_no);
            Sing("appid", appid);
        }
        /// <summary>
        /// 充值成功
        /// </summary>
        /// <param name="flow_no"></param>
        [NotNull]
        public void recharge_success(string flow_no)
        {
            bll.SelctyByFlowNo(flow_no);
        }

        [NotNull]
        public void recharge_fail(string flow_no)
        {
            bll.RechargeFail(flow_no);
        }


    }
}
