/*
 * Sends templated member notifications for a merchant. Each method looks up the message_pars row
 * for merId and a fixed template type, and returns without sending if that row is missing.
 * Otherwise it has message_sale_demo build a payload from the openid, the row's template_id, an
 * empty link and the caller's texts, then passes the string to MessageService.Create. The three
 * methods differ only in the template type and the builder they call.
 */
using Api.BLL.b2b.DAL_N;
using Api.Model.b2b;
using Db;

namespace Api.BLL.b2b
{
    public class SendMessagePosService
    {
        readonly DBContext Db;

        public SendMessagePosService(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary>
        /// 会员开通成功
        /// </summary>
        /// <param name="openid"></param>
        public void SendBecomeVip(string openid,string header, string footer, string card_number, string address, string vip_name, string vip_phone, string exp_date, int merId) {
            message_parsDAL bll = new message_parsDAL(Db);
            int template_type = 101;
            // Template type 101 picks the configured row; a merchant without that row gets no
            // message and no error.
            message_pars models = bll.SelectById(merId,template_type);
            if (models != null)
            {
                

                message_sale_demo msg_demo2 = new message_sale_demo();
                string _url = "";
                string _wx_post2 = msg_demo2.get_member_success_demo(openid, models.template_id.ToString(), _url, header, footer, card_number, address, vip_name, vip_phone, exp_date);
                MessageService ms = new MessageService();
                ms.Create(_wx_post2);
            }
        }

        /// <summary>
        /// 充值成功
        /// </summary>
        /// <param name="openid"></param>
        public void GetChargeSuccess(string openid, string head_str, string foot_str, string time, string shop, string type, string price, string score, int merId)
        {
            message_parsDAL bll = new message_parsDAL(Db);
            // Uses template type 103 and passes shop, type, price and score to the builder
            // unchanged.
            int template_type = 103;
            message_pars models = bll.SelectById(merId, template_type);
            if (models != null)
            {
              
                message_sale_demo msg_demo = new message_sale_demo();
                string _url = "";
                string _wx_code = msg_demo.get_charge_success_demo(openid, models.template_id.ToString(), _url, head_str, foot_str, time, shop, type, price, score);
                MessageService msbll = new MessageService();
                msbll.Create(_wx_code);
            }
        }

        /// <summary>
        /// 充值成功通知
        /// </summary>
        /// <param name="openid"></param>
        public void SendRechargeSuccessMessage(string openid, string head_str, string foot_str, string price, string time, string total_price, int merId)
        {
            message_parsDAL bll = new message_parsDAL(Db);
            // Uses template type 106. price, time and total_price arrive as preformatted strings
            // and are not checked here.
            int template_type = 106;
            message_pars models = bll.SelectById(merId, template_type);
            if (models != null)
            {

                message_sale_demo msg_demo = new message_sale_demo();
                string _url = "";
                string _wx_code = msg_demo.get_recharge_success_demo(openid, models.template_id.ToString(), _url, head_str, foot_str, price, time, total_price);
                MessageService msbll = new MessageService();
                msbll.Create(_wx_code);


            }
        }

    }
}
