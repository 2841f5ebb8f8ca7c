/*
 * Manages the current operator's shopping cart: adding goods singly, by scan or in batches from
 * JSON, changing quantities and remarks, deleting lines, and moving the cart into an order. Every
 * action goes through one ShopCartService built on GetDBContext and identifies the cart by
 * _Oper.oper_id, with cus_level, MerId and supcust_no passed where the service takes them. Actions
 * that change quantities return the refreshed cart from GetAll in the same reply.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Db;
using Db.DbModels;
using System;
using System.Collections.Generic;
using System.Data;

namespace Api.SingOut.b2b.mina
{
    [MustLogin]
    public class shopcart:BaseService
    {
        private readonly ShopCartService bll;
        public shopcart()
        {
            this.bll = new ShopCartService(this.GetDBContext());
        }
        /// <summary>
        /// 购物车添加商品
        /// </summary>
        [NotNull]
        public void add(String goods_id, decimal qty)
        {
            // Only goods_id and qty are set on the new cart row, and the owner is given by the
            // oper_id passed to add.
            tr_shopcart shopcart = new tr_shopcart
            {
                goods_id = goods_id,
                qty = qty
            };
            this.bll.add(shopcart, this._Oper.oper_id, this._Oper.cus_level, _Oper.MerId);
            // After the add, the whole cart is read back with the two-argument GetAll and returned
            // as datas.
            this.Sing("datas", this.bll.GetAll(this._Oper.oper_id, this._Oper.supcust_no));
        }
        /// <summary>
        /// 购物车添加备注
        /// </summary>
        [NotNull]
        public void add_remark(String shopcart_id, String remark)
        {
            // shopcart_id arrives as a string and is converted with Conv.ToDecimal before the
            // update. delete does the same.
            this.bll.UpdateItemRemark(Conv.ToDecimal(shopcart_id), remark);
        }
        /// <summary>
        /// 购物车加入到订单
        /// </summary>
        [NotNull]
        public void add_order(String ord_id)
        {
            this.bll.add_order(ord_id, this._Oper.oper_id,  _Oper.MerId);
        }
        /// <summary>
        /// 购物车加入到订单
        /// </summary>
        [NotNull]
        public void modify_order(String ord_id)
        {
            // Takes the same arguments as add_order but calls modify_order.
            this.bll.modify_order(ord_id, this._Oper.oper_id,  _Oper.MerId);
        }
        /// <summary>
        /// 扫码添加
        /// </summary>
        [NotNull]
        public void scan_add(String goods_no, decimal qty)
        {
            // Goods are identified here by goods_no, not goods_id as in add.
            this.bll.scan_add(goods_no, qty, this._Oper.oper_id, this._Oper.cus_level, _Oper.MerId);
        }
        /// <summary>
        /// 购物车列表
        /// </summary>
        [NotNull]
        public void get_all()
        {
            this.Sing("datas", this.bll.GetAll(this._Oper.oper_id, this._Oper.supcust_no));
        }
        /// <summary>
        /// 购物车列表
        /// </summary>
        [NotNull]
        public void get_all_list()
        {
            // Uses the three-argument GetAll that also takes cus_level, whereas get_all and the
            // quantity-changing actions use the two-argument overload.
            DataTable dt = this.bll.GetAll(this._Oper.oper_id, this._Oper.supcust_no, this._Oper.cus_level);
            this.Sing("datas", dt);
        }
        /// <summary>
        /// 得到指定商品
        /// </summary>
        [NotNull]
        public void get_choose_goods(String goods_ids)
        {
        
            this.Sing("datas", this.bll.GetChooseGoods(goods_ids, this._Oper.supcust_no, this._Oper.oper_id, this._Oper.cus_level));
        }
         /// <summary>
        /// 删除购物车
        /// </summary>
        [NotNull]
        public void delete(String shopcart_id)
        {
            this.bll.Delete(Conv.ToDecimal(shopcart_id));
        }
        /// <summary>
        /// 数量-1
        /// </summary>
        [NotNull]
        public void delete_qty_one(String goods_id)
        {
            tr_shopcart cart = new tr_shopcart();
            cart.goods_id = goods_id;
            Decimal qty;
            // DeleteQtyOne reports the resulting quantity through qty, which is returned alongside
            // the refreshed cart. Only goods_id is set on the cart row passed in.
            this.bll.DeleteQtyOne(cart, out qty, this._Oper.oper_id, this._Oper.cus_level);
            this.Sing("qty", qty);
            this.Sing("datas", this.bll.GetAll(this._Oper.oper_id, this._Oper.supcust_no));
        }
        /// <summary>
        /// 数量+1
        /// </summary>
        [NotNull]
        public void add_qty_one(String goods_id)
        {
            tr_shopcart cart = new tr_shopcart();
            cart.goods_id = goods_id;
            decimal qty;
            // AddQtyOne also takes MerId and supcust_no, which the decrement path does not.
            this.bll.AddQtyOne(cart, out qty, this._Oper.oper_id, this._Oper.cus_level, _Oper.MerId, _Oper.supcust_no);
            this.Sing("qty", qty);
            this.Sing("datas", this.bll.GetAll(this._Oper.oper_id, this._Oper.supcust_no));
        }
        /// <summary>
        /// 立即购买
        /// </summary>
        [NotNull]
        public void add_qty_list(String json)
        {
            // Entries in datas carry their quantity under num, not qty. An empty datas yields an
            // empty list for AddList, and an entry with goods_id G1 and num "3" becomes a cart row
            // with qty 3.
            ReadContextByJson rj = new ReadContextByJson(json);
            List<tr_shopcart> lines = new List<tr_shopcart>();
            if (rj.Read("datas") != "")
            {
                foreach (ReadContextByJson rj_line in rj.ReadList("datas"))
                {
                    tr_shopcart line = new tr_shopcart
                    {
                        goods_id = rj_line.Read("goods_id"),
                        qty = Conv.ToDecimal(rj_line.Read("num"))
                    };
                    lines.Add(line);
                }
            }
            this.bll.AddList(lines, _Oper.MerId, _Oper.oper_id, _Oper.cus_level, _Oper.supcust_no);

        }
        /// <summary>
        /// 购物车添加多个 指定客户
        /// </summary>
        [NotNull]
        public void add_car_qty_list(String json)
        {
            // Parses exactly as add_qty_list does. The only difference is that the list goes to
            // AddCarList instead of AddList.
            ReadContextByJson rj = new ReadContextByJson(json);
            List<tr_shopcart> lines = new List<tr_shopcart>();
            if (rj.Read("datas") != "")
            {
                foreach (ReadContextByJson rj_line in rj.ReadList("datas"))
                {
                    tr_shopcart line = new tr_shopcart
                    {
                        goods_id = rj_line.Read("goods_id"),
                        qty = Conv.ToDecimal(rj_line.Read("num"))
                    };
                    lines.Add(line);
                }
            }
            this.bll.AddCarList(lines, _Oper.MerId, _Oper.oper_id, _Oper.cus_level, _Oper.supcust_no);
        }
    }

}
