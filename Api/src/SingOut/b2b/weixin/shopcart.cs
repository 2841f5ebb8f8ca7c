/*
 * Manages a logged-in user's shopping cart: it adds goods singly, by scan or in batches from JSON,
 * and changes quantities one step at a time. It also adds remarks, deletes rows and lists the
 * cart, and it creates or modifies an order from the cart. Every call takes the operator id,
 * customer level, merchant id or supcust_no from SessionHelper rather than from request arguments.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 购物车
    /// </summary>
    [MustLogin]
    public class shopcart : BaseService
    {
        private readonly ShopCartService bll;

        public shopcart()
        {
            bll = new ShopCartService(GetDBContext());
        }

        /// <summary>
        /// 增加
        /// </summary>
        [NotNull]
        public void add(string goods_id, decimal qty)
        {
            tr_shopcart sc = new tr_shopcart
            {
                goods_id = goods_id,
                qty = qty
            };
            // The session's customer level and merchant id go to the service alongside goods_id
            // and qty.
            bll.add(sc, SessionHelper.oper_id, SessionHelper.cus_level,SessionHelper.MerId);
        }

        /// <summary>
        /// 备注
        /// </summary>
        [NotNull]
        public void add_remark(string shopcart_id, string remark)
        {
            // The cart row id arrives as a string and is converted with Conv.ToDecimal because the
            // service takes the row id as a decimal.
            bll.UpdateItemRemark(Conv.ToDecimal(shopcart_id), remark);
        }

        /// <summary>
        /// 购物车转订单
        /// </summary>
        /// <param name="ord_id"></param>
        [NotNull]
        public void add_order(string ord_id)
        {
            // Both add_order and modify_order pass only ord_id plus the session's operator and
            // merchant ids; the cart contents are not sent from here.
            bll.add_order(ord_id, SessionHelper.oper_id, SessionHelper.MerId);
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        /// <param name="ord_id"></param>
        [NotNull]
        public void modify_order(string ord_id)
        {
            bll.modify_order(ord_id, SessionHelper.oper_id, SessionHelper.MerId);
        }

        /// <summary>
        /// 扫码下单
        /// </summary>
        /// <param name="goods_no"></param>
        /// <param name="qty"></param>
        [NotNull]
        public void scan_add(string goods_no, decimal qty)
        {
            // scan_add identifies goods by goods_no rather than goods_id.
            bll.scan_add(goods_no, qty, SessionHelper.oper_id, SessionHelper.cus_level,SessionHelper.MerId);
        }

        /// <summary>
        /// 查询(全部)
        /// </summary>
        public void get_all()
        {
            // This GetAll overload takes no customer level, while get_all_list calls the
            // three-argument one with cus_level.
            Sing("datas", bll.GetAll(SessionHelper.oper_id,SessionHelper.supcust_no));
        }

        /// <summary>
        /// 查询（全部）
        /// </summary>
        [MustLogin]
        public void get_all_list()
        {
            DataTable dt = bll.GetAll(SessionHelper.oper_id, SessionHelper.supcust_no, SessionHelper.cus_level);
            Sing("datas", dt);
        }

        /// <summary>
        /// 查询（选择）
        /// </summary>
        [NotNull]
        public void get_choose_goods(string goods_ids)
        {
            // goods_ids is passed through unparsed as a single string.
            Sing("datas", bll.GetChooseGoods(goods_ids, SessionHelper.supcust_no, SessionHelper.oper_id, SessionHelper.cus_level));
        }

        /// <summary>
        /// 删除
        /// </summary>
        [NotNull]
        public void delete(string shopcart_id)
        {
            // delete converts shopcart_id the same way as add_remark before removing the row.
            bll.Delete(Conv.ToDecimal(shopcart_id));
        }
        /// <summary>
        /// delete_qty_one
        /// </summary>
        /// <param name="goods_id"></param>
        [NotNull]
        public void delete_qty_one(string goods_id)
        {
            tr_shopcart sc = new tr_shopcart
            {
                goods_id = goods_id,
            };
            decimal qty;
            // DeleteQtyOne fills qty through its out parameter, and that value is returned to the
            // client.
            bll.DeleteQtyOne(sc, out qty, SessionHelper.oper_id, SessionHelper.cus_level);
            Sing("qty", qty);
        }

        /// <summary>
        /// add_qty_one    
        /// </summary>
        [NotNull]
        public void add_qty_one(string goods_id)
        {
            tr_shopcart sc = new tr_shopcart
            {
                goods_id = goods_id,
            };
            decimal qty;
            // AddQtyOne also receives the merchant id and supcust_no, which DeleteQtyOne does not.
            bll.AddQtyOne(sc, out qty, SessionHelper.oper_id, SessionHelper.cus_level,SessionHelper.MerId, SessionHelper.supcust_no);
            Sing("qty", qty);
        }

        /// <summary>
        /// add list
        /// </summary>
        [NotNull]
        public void add_qty_list(string json)
        {
            ReadContextByJson context = new ReadContextByJson(json);
            var scs = new List<tr_shopcart>();
            // An empty datas value skips parsing, so AddList is still called with an empty list.
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    // The JSON field num supplies the quantity and goes through Conv.ToDecimal.
                    tr_shopcart sc = new tr_shopcart
                    {
                        goods_id = line.Read("goods_id"),
                        qty = Conv.ToDecimal(line.Read("num"))
                    };
                    scs.Add(sc);
                }
            }
            bll.AddList(scs, SessionHelper.MerId, SessionHelper.oper_id, SessionHelper.cus_level, SessionHelper.supcust_no);
        }
        /// <summary>
        /// add car list
        /// </summary>
        [NotNull]
        public void add_car_qty_list(string json)
        {
            // Parsing matches add_qty_list exactly; only the service method differs, AddCarList
            // instead of AddList.
            ReadContextByJson context = new ReadContextByJson(json);
            var scs = new List<tr_shopcart>();
            if (context.Read("datas") != "")
            {
                foreach (var line in context.ReadList("datas"))
                {
                    tr_shopcart sc = new tr_shopcart
                    {
                        goods_id = line.Read("goods_id"),
                        qty = Conv.ToDecimal(line.Read("num"))
                    };
                    scs.Add(sc);
                }
            }
            bll.AddCarList(scs, SessionHelper.MerId, SessionHelper.oper_id,SessionHelper.cus_level, SessionHelper.supcust_no);
        }
    }
}
