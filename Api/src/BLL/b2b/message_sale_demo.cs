/*
 * Turns each notice type's fields into the JSON body of an official account template message.
 * Every public method forwards to one builder that places first, the numbered keywords and remark
 * under data, each with the same colour.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Api.BLL.b2b
{
    /// <summary>
    /// Builds the official account's template messages:
    /// {"touser","template_id","url","data":{"first","keyword1".."keywordN","remark"}}, each data
    /// item {"value","color"}. The first and remark lines come before the keywords in each call.
    /// </summary>
    public class message_sale_demo
    {
        /// <summary>
        /// Keywords are numbered by position from keyword1, so the argument order at each call site
        /// decides which template field each value fills. An empty keyword list yields only first
        /// and remark.
        /// </summary>
        private static string Build(string openid, string template_id, string url, string first, string remark, params string[] keywords)
        {
            var data = new Dictionary<string, object> { { "first", new { value = first, color = "#173177" } } };
            for (int i = 0; i < keywords.Length; i++)
            {
                data.Add("keyword" + (i + 1), new { value = keywords[i], color = "#173177" });
            }
            // remark is added after every keyword, so it always closes the data block.
            data.Add("remark", new { value = remark, color = "#173177" });
            // The anonymous object's property names become the JSON keys, so template_id and url
            // take their names from the parameters.
            return JsonConvert.SerializeObject(new { touser = openid, template_id, url, data });
        }

        /// <summary>
        /// 订单成功通知：商家、下单时间、商品、金额
        /// </summary>
        public string get_order_success_demo(string openid, string template_id, string url, string first, string remark,
            string shop, string time, string goods, string cost)
        {
            // shop, time, goods and cost fill keyword1 to keyword4 in that order.
            return Build(openid, template_id, url, first, remark, shop, time, goods, cost);
        }

        /// <summary>
        /// 商城订单接单通知：订单号、金额、支付方式、日期
        /// </summary>
        public string get_mall_order_accept_demo(string openid, string template_id, string url, string first, string remark,
            string ord_id, string amount, string pay_type, string date)
        {
            return Build(openid, template_id, url, first, remark, ord_id, amount, pay_type, date);
        }

        /// <summary>
        /// 会员开通成功：卡号、地址、姓名、电话、有效期
        /// </summary>
        public string get_member_success_demo(string openid, string template_id, string url, string first, string remark,
            string card_number, string address, string vip_name, string vip_phone, string exp_date)
        {
            // Five values map to keyword1 to keyword5, from card_number through exp_date.
            return Build(openid, template_id, url, first, remark, card_number, address, vip_name, vip_phone, exp_date);
        }

        /// <summary>
        /// 充值成功：时间、门店、类型、金额、积分
        /// </summary>
        public string get_charge_success_demo(string openid, string template_id, string url, string first, string remark,
            string time, string shop, string type, string price, string score)
        {
            return Build(openid, template_id, url, first, remark, time, shop, type, price, score);
        }

        /// <summary>
        /// 充值成功通知：金额、时间、余额
        /// </summary>
        public string get_recharge_success_demo(string openid, string template_id, string url, string first, string remark,
            string price, string time, string total_price)
        {
            // Only three keywords are produced here: price, time, then total_price.
            return Build(openid, template_id, url, first, remark, price, time, total_price);
        }
    }
}
