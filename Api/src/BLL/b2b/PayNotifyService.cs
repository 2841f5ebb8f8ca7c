/*
 * Handles payment results and key lookup for an id that may name a recharge_flow row or a tr_order
 * row. Success picks its path by which record exists, Fail works only on tr_order, and PayKey
 * needs either record before it reads the merchant account. All data access goes through the
 * DBContext given to the constructor.
 */
using Api.Model.b2b;
using Db;
using Db.DbModels;
using Api.Helper.Exceptions;

namespace Api.BLL.b2b
{
    public class PayNotifyService
    {
        readonly DBContext Db;

        public PayNotifyService(DBContext _Db)
        {
            Db = _Db;
        }

        public void Success(string pay_no, string ord_id)
        {
            DAL_N.RechargeDAL recharge = new DAL_N.RechargeDAL(Db);
            // The recharge table is checked first, so an id found there never reaches CommitWXPay,
            // even if a tr_order row has the same id.
            recharge_flow modelRecharge = recharge.SelectByNo(ord_id);
            if (modelRecharge != null)
            {
                if (modelRecharge.tran_type != "0")
                {
                    return;
                }
                // A record already at status "1" is left alone, so a repeated success notice does
                // not run RechargeSuccess a second time.
                if (modelRecharge.status == "1")
                {
                    return;
                }
                recharge.RechargeSuccess(ord_id);
            }
            else
            {
                OrderService os = new OrderService(Db);
                os.CommitWXPay(ord_id);
            }
        }

        public void Fail(string pay_no, string ord_id)
        {
            DAL_N.tr_orderDAL order = new DAL_N.tr_orderDAL(Db);
            Db.DbModels.tr_order modelOrder = order.SelectById(ord_id);
            if (modelOrder == null)
            {
                throw new RenritroException("不存在订单");
            }
            // Only orders with pay_type "0" may be marked failed; any other value throws before
            // the model is changed.
            if (modelOrder.pay_type != "0")
            {
                throw new RenritroException("该订单不属于在线支付");
            }
            modelOrder.build_status = "2";
            Db.Update(modelOrder, "ord_id", "build_status");
        }

        public string PayKey(string ord_id)
        {
            DAL_N.RechargeDAL recharge = new DAL_N.RechargeDAL(Db);
            recharge_flow modelRecharge = recharge.SelectByNo(ord_id);
            DAL_N.tr_orderDAL order = new DAL_N.tr_orderDAL(Db);
            Db.DbModels.tr_order modelOrder = order.SelectById(ord_id);
            if (modelOrder == null && modelRecharge == null)
            {
                throw new RenritroException("不存在订单");
            }
            if (modelOrder != null)
            {
                DAL_N.merchant_acc acc = new DAL_N.merchant_acc(Db);
                merchant_acc modelAcc = acc.SelectById();
                if (modelAcc != null)
                {
                    return modelAcc.wx_paykey;
                }
            }
            else if (modelRecharge != null)
            {
                DAL_N.merchant_acc acc = new DAL_N.merchant_acc(Db);
                merchant_acc modelAcc = acc.SelectById();
                if (modelAcc != null)
                {
                    return modelAcc.wx_paykey;
                }
            }
            // Reached when the order or recharge exists but no merchant_acc row is found.
            return "";
        }
    }
}
