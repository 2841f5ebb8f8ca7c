/*
 * Returns one order for ord_id, sending each header field under its own key as text and the
 * order's lines as a table; unlike the mina services, the class carries no MustLogin attribute.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Model.b2b;
using Db.DbModels;
using System.Data;
using System.Runtime.CompilerServices;

namespace Api.SingOut.b2b.weixin
{
    public class send_message : BaseService
    {
        private readonly OrderService bll;

        public send_message()
        {
            bll = new OrderService(GetDBContext());
        }

        /// <summary>
        /// 询价单
        /// </summary>
        [NotNull]
        public void get_order(string ord_id)
        {
            tr_order order;
            DataTable lines;
            // order is read without a null check, so GetOrder must set it for the given ord_id.
            bll.GetOrder(ord_id, out order, out lines);
            Sing("ord_id", order.ord_id);
            // create_time uses a 24-hour year-month-day pattern with seconds.
            Sing("create_time", order.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
            Sing("sname", order.sname);
            Sing("mobile", order.mobile);
            Sing("address", order.address);
            Sing("qty", order.qty.ToString());
            Sing("amount", order.amount.ToString());
            Sing("enable_qty", order.enable_qty.ToString());
            Sing("enable_amount", order.enable_amount.ToString());
            Sing("status", order.status);
            Sing("lines", lines);
        }
    }
}
