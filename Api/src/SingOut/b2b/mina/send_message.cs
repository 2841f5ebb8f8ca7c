/*
 * Returns one order's header fields and its lines for a given ord_id through
 * OrderService.GetOrder.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;
using System;
using System.Data;

namespace Api.SingOut.b2b.mina
{
    public class send_message : BaseService
    {
        private readonly OrderService bll;
        public send_message()
        {
            this.bll = new OrderService(this.GetDBContext());
        }
        [NotNull]
        public void get_order(String ord_id)
        {
            tr_order ord;
            DataTable lines;
            this.bll.GetOrder(ord_id, out ord, out lines);
            // Sends the same header fields as order.get_order except cus_remark, supcust_no and
            // reach_time, with create_time as yyyy-MM-dd HH:mm:ss. Unlike order, this class
            // carries no MustLogin attribute.
            this.Sing("ord_id", ord.ord_id);
            this.Sing("create_time", ord.create_time.ToString("yyyy-MM-dd HH:mm:ss"));
            this.Sing("sname", ord.sname);
            this.Sing("mobile", ord.mobile);
            this.Sing("address", ord.address);
            this.Sing("qty", ord.qty.ToString());
            this.Sing("amount", ord.amount.ToString());
            this.Sing("enable_qty", ord.enable_qty.ToString());
            this.Sing("enable_amount", ord.enable_amount.ToString());
            this.Sing("status", ord.status);
            this.Sing("lines", lines);
        }
    }
}
