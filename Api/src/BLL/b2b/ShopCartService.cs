/*
 * Keeps each customer's shopping cart in the tr_shopcart table, with rows keyed by open_id (the
 * oper_id argument) and goods_id. Single-item methods look up an existing open row and then either
 * insert a new priced line or change the quantity of the row they found. The list and order-based
 * methods do several statements inside one DBContext transaction, roll back on any error and
 * always close the connection in finally. Prices come from the dbo.FUNC_GET_ITEM_SALE_PRICE
 * database function or from GoodsService, and the GetAll and GetChooseGoods read paths write fresh
 * prices back to every cart line before returning rows.
 */
using Db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Db.DbModels;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.b2b;
using static Api.BLL.b2b.CustomerService;
using System.Web.UI.WebControls;
using static Api.BLL.b2b.GoodsService;

namespace Api.BLL.b2b
{
    public class ShopCartService
    {
        private readonly DBContext Db;
        private readonly GoodsService goodsService;
        /// <summary>
        /// GoodsService is built on the same DBContext, so its queries share this service's
        /// connection and any transaction opened here.
        /// </summary>
        public ShopCartService(DBContext _Db)
        {
            this.Db = _Db;
            this.goodsService = new GoodsService(_Db);
        }

        /// <summary>
        /// A null value is sent as an empty string rather than DBNull, so an SQL comparison against
        /// a missing id matches empty-string keys instead of no rows.
        /// </summary>
        private static IDbDataParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// 加入购物车
        /// </summary>
        /// <param name="shopcart"></param>
        public void add(tr_shopcart shopcart, string oper_id, string cus_level, int merId)
        {
            string sql = "";
            try
            {
                // Checks the quantity before any database work, so an oversized request never
                // reaches the cart.
                if (shopcart.qty > 99999999) throw new RenritroException($"交易数量过大[{shopcart.qty}]，请与业务员联系处理");

                // Cart rows whose trans_no is null or 1 count as the open cart. Only the first
                // matching row is used later.
                sql = "select * from tr_shopcart where goods_id=@goods_id and open_id=@oper_id and isnull(trans_no,1)=1 ";
                DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", shopcart.goods_id), Param("@oper_id", oper_id) });
                // With no open row for this goods, a new line is priced and inserted. Otherwise
                // the existing line's quantity is overwritten.
                if (!dt.Any())
                {
                    //查找商品表品编号
                    sql = "select a.goods_id,a.goods_name,dbo.FUNC_GET_ITEM_SALE_PRICE(@oper_id,a.goods_id) as price from goods a with(nolock) where a.goods_id=@goods_id";
                    DataTable dt2 = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", shopcart.goods_id) });
                    if (dt2.Rows.Count == 0)
                    {
                        throw new RenritroException("该商品不存在！");
                    }

                    // The price comes from the database function for this customer and goods. A
                    // non-positive result stops the add so that a zero-amount line is never
                    // stored.
                    decimal price = Conv.ToDecimal(dt2.Rows[0]["price"]);
                    if (price <= 0) throw new RenritroException($"客户[{oper_id}] 商品[{dt2.Rows[0]["goods_name"]}]价格异常");

                    // The amount cap is checked against the computed line total. For example, qty
                    // 10 at price 2.5 gives 25, which passes.
                    if (shopcart.qty * price > 99999999) throw new RenritroException($"交易金额过大[{shopcart.qty * price}]，请与业务员联系处理");

                    // INSERT…SELECT over an aggregate without GROUP BY always yields exactly one
                    // row. When the customer has no open lines, max(row_index) is null and the new
                    // line gets row_index 1. Otherwise it gets max+1.
                    sql = $@"insert into tr_shopcart (mc_id,open_id,row_index,goods_id,price,qty,amount,create_time,trans_no) 
                         select '{merId}',@oper_id,isnull(max(row_index),0)+1,@goods_id,'{price}','{shopcart.qty}','{shopcart.qty * price}',getdate(),1 
                         from tr_shopcart where mc_id='{merId}' and open_id=@oper_id and isnull(trans_no,1)=1 ";
                    Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", shopcart.goods_id) });
                }
                else
                {
                    // On an existing line the quantity is replaced, not added to. The amount is
                    // recomputed from the price already stored on that row, and the price itself
                    // is not refreshed.
                    sql = $"update tr_shopcart set qty='{shopcart.qty}',amount={shopcart.qty}*price where shopcart_id='{dt.Rows[0]["shopcart_id"]}' ";
                    Db.ExecuteScalar(sql);
                }
            }
            catch (Exception ex)
            {
                // The log records the SQL of the step that failed, because sql is reassigned
                // before each statement, and then the exception propagates to the caller.
                LogHelper.WriteLog("ShopCartService->add(0)", ex.ToString(), sql, oper_id);
                throw ex;
            }
        }

        /// <summary>
        /// Puts an unreviewed order back into the customer's cart for editing. The cart is cleared,
        /// refilled from the order's items and the order is marked as status 2, all in one
        /// transaction so that a failure leaves cart and order unchanged.
        /// </summary>
        public void modify_order(string ord_id, string oper_id, int merId)
        {
            try
            {
                Db.BeginTran();
                string sql = "select * from tr_order where ord_id=@ord_id ";
                DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@ord_id", ord_id) });
                // Exactly one order row must match. Zero or duplicate rows are both rejected
                // before anything is changed.
                if (dt == null || dt.Rows.Count != 1)
                {
                    throw new Exception("订单异常");
                }
                else if (Conv.ToString(dt.Rows[0]["status"]) != "0")
                {
                    // Only orders with status "0" may be reopened. Other statuses abort before the
                    // cart is touched.
                    throw new Exception("未审核订单才能修改");
                }

                // Deletes every cart row of this customer, for any merchant, so nothing from the
                // old cart survives the reload.
                sql = "delete from tr_shopcart where open_id=@oper_id ";
                Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id) });

                // Copies order lines with their original row_index and price and recomputes the
                // amount. The WHERE filter on b's flags drops items that have no bi_t_item_info
                // row, despite the left join. trans_no is left null, which the other queries treat
                // as open.
                sql = $@"insert into tr_shopcart(mc_id, open_id, row_index, goods_id, price, qty, amount, create_time)
                select '{merId}',
                       @oper_id,
                       a.row_index,
                       a.goods_id,
                       a.price,
                       a.qty,
                       a.qty * a.price,
                       getdate()
                from tr_order_item a
                         left join bi_t_item_info b on a.goods_id = b.item_no
                where a.ord_id = @ord_id
                  and a.enable = '1'
                  and b.display_flag = '1'
                  and b.is_show_mall = '1'";

                Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@ord_id", ord_id) });

                // The status guard in the WHERE clause means the order changes only if it is still
                // 0 at this point.
                sql = "update tr_order set status='2' where ord_id=@ord_id and status='0' ";
                Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@ord_id", ord_id) });
                Db.CommitTran();
            }
            catch (Exception)
            {
                // Any failure undoes the delete and insert together. The finally block then closes
                // the connection on every path.
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 商品备注
        /// </summary>
        /// <param name="shopcart_id"></param>
        /// <param name="remark"></param>
        public void UpdateItemRemark(decimal shopcart_id, string remark)
        {
            // shopcart_id is embedded in the text while the remark goes as a parameter. The update
            // touches no row when the id does not exist.
            string sql = $"update tr_shopcart set remark=@remark where shopcart_id='{shopcart_id}' ";
            Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@remark", remark) });
        }

        /// <summary>
        /// Replaces the customer's whole cart with the displayable, enabled items of an order. It
        /// works like modify_order without checking the order's status and without changing the
        /// order.
        /// </summary>
        public void add_order(string ord_id, string oper_id, int merId)
        {
            try
            {
                Db.BeginTran();

                string sql = "delete from tr_shopcart where open_id=@oper_id ";
                Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id) });

                sql = $@"insert into tr_shopcart(mc_id, open_id, row_index, goods_id, price, qty, amount, create_time)
                select '{merId}',
                       @oper_id,
                       a.row_index,
                       a.goods_id,
                       a.price,
                       a.qty,
                       a.qty * a.price,
                       getdate()
                from tr_order_item a
                         left join bi_t_item_info b on a.goods_id = b.item_no
                where a.ord_id = @ord_id
                  and a.enable = '1'
                  and b.display_flag = '1'
                  and b.is_show_mall = '1'";
                Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@ord_id", ord_id) });

                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// Adds a goods item found by its barcode. The goods id and default-unit price strings are
        /// read before the transaction starts, and the quantity is added to any existing cart line.
        /// </summary>
        public void scan_add(string goods_no, decimal qty, string oper_id, string cus_level, int merId)
        {
            string sql = @"select a.goods_id from goods a where a.barcode = @goods_no";
            DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_no", goods_no) });
            if (!dt.Any())
            {
                // An unknown barcode raises a REST error before any cart query runs.
                throw new RenritroException(RestType.RestError, "该商品不存在！");
            }
            // If several goods share a barcode, the first returned row is used.
            string goods_id = dt.FirstOrDefault("goods_id");

            // Uses the customer's own new_price from bi_t_cust_price when it is above 0. Otherwise
            // it falls back to the prices column of the default unit, returning both as a string
            // for GetPriceOne.
            sql = @"select a.goods_id,
                   a.unit_no,
                   (case when isnull(m.new_price, 0) > 0 then Convert(varchar(50), m.new_price) else a.prices end) as prices
            from goods_std a
                     left join (select distinct item_no, new_price from Dbo.bi_t_cust_price where cust_id = @oper_id) m
                               on a.goods_id = m.item_no
            where a.goods_id = @goods_id
              and a.is_default = '1' ";
            dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", goods_id) });
            // Stays empty when the goods has no default unit row. GetPriceOne then receives an
            // empty string.
            string prices = "";
            if (dt.Any())
            {
                prices = dt.FirstOrDefault("prices");
            }
            // Unlike add, this lookup ignores trans_no, so a row with any trans_no counts as
            // already in the cart.
            sql = "select * from tr_shopcart where goods_id=@goods_id and open_id=@oper_id";
            DataTable dt1 = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", goods_id), Param("@oper_id", oper_id) });

            try
            {
                Db.BeginTran();

                // The unit price for this customer level is resolved from the prices string and
                // converted to decimal.
                decimal price = Conv.ToDecimal(goodsService.GetPriceOne(prices, cus_level));
                //判断商品是否已经加入购物车，如果加入购物车直接修改
                if (dt1.Rows.Count == 0)
                {
                    // row_index is the value GetRowIndex returns, which is the current maximum for
                    // this merchant and customer. create_time uses the application clock rather
                    // than the database's getdate().
                    sql = $@"insert into tr_shopcart(mc_id, open_id, row_index, goods_id, price, qty, amount, create_time)
                    values ('{merId}', @oper_id, '{GetRowIndex(merId, oper_id)}', @goods_id, '{price}', '{qty}', '{qty * price}',
                            '{DateTime.Now}')";
                    Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", goods_id) });
                }
                else
                {
                    // The scanned quantity and its amount at the newly resolved price are added to
                    // the existing line. For example, qty 3 at price 2 adds 3 to qty and 6 to
                    // amount, and the row's stored price stays as it was.
                    sql = $@"update tr_shopcart set qty = isnull(qty,0)+{qty} ,amount = isnull(amount,0) + {qty * price}
                    where goods_id = @goods_id and open_id = @oper_id";
                    Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@goods_id", goods_id), Param("@oper_id", oper_id) });
                }
                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 获取客户车内所有商品
        /// </summary>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public DataTable GetAll(string oper_id, string supcust_no)
        {
            // The left join keeps cart lines whose goods row is missing, and their goods columns
            // come back null. The image URL is built in SQL by putting the configured image server
            // base in front of small_img_url.
            var sql = @"select a.shopcart_id,a.row_index,a.goods_id,b.goods_no,b.goods_name,b.small_img_url,'" + Appsetting.B2B_Imgsvr + @"' + b.small_img_url as small_img_full_url
                            ,a.price,a.amount,a.qty,b.unit_no,isnull(a.remark, '') remark
                            from tr_shopcart a with(nolock)
                            left join goods b with(nolock) on a.goods_id = b.goods_id
                            where a.open_id = @oper_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@oper_id", oper_id) });
        }

        /// <summary>
        /// 获取客户车内所有商品(更新价格)
        /// </summary>
        /// <param name="oper_id"></param>
        /// <param name="cus_level"></param>
        /// <returns></returns>
        public DataTable GetAll(string oper_id, string supcust_no, string cus_level)
        {
            // Reads the current sale price of every cart line for supcust_no. The next step writes
            // these prices back before the cart is returned.
            var sql1 = @"select a.shopcart_id,a.goods_id,a.unit_no,dbo.FUNC_GET_ITEM_SALE_PRICE(@supcust_no,a.goods_id) as price
                              from tr_shopcart a with(nolock)
                              where a.open_id = @oper_id";
            var dt = Db.ExecuteToTable(sql1, new IDbDataParameter[] { Param("@supcust_no", supcust_no), Param("@oper_id", oper_id) });

            var sql2 = "";
            foreach (DataRow dr in dt.Rows)
            {
                // Builds one UPDATE per cart line and sends them as a single batch. Each line gets
                // the new price, and its amount becomes the stored qty times that price.
                sql2+= $"update tr_shopcart set price='{dr["price"]}',amount=qty * {dr["price"]} where shopcart_id='{dr["shopcart_id"]}';";
            }
            Db.ExecuteScalar(sql2);

            // Same projection as the single-customer GetAll, re-read after the price refresh so
            // callers see the updated price and amount.
            var sql3 = @"select a.shopcart_id,a.row_index,a.goods_id,b.goods_no,b.goods_name,b.small_img_url,'" + Appsetting.B2B_Imgsvr + @"' + b.small_img_url as small_img_full_url
                            ,a.price,a.amount,a.qty,b.unit_no,isnull(a.remark, '') remark
                            from tr_shopcart a with(nolock)
                            left join goods b with(nolock) on a.goods_id = b.goods_id
                            where a.open_id = @oper_id";
            var dt2 = Db.ExecuteToTable(sql3, new IDbDataParameter[] { Param("@oper_id", oper_id) });
            return dt2;



        }

        /// <summary>
        /// 根据商品编号获取购物车的时候订单提交的时候直接生成，提升用户体验
        /// </summary>
        /// <returns></returns>
        public DataTable GetChooseGoods(string goods_ids, string supcust_no, string oper_id, string cus_level)
        {
            // Returns an empty table only if an exception is thrown, and in that case the
            // exception is rethrown anyway.
            DataTable dt = new DataTable();
            try
            {
                Db.BeginTran();
                // Each comma-separated id becomes its own parameter. For example, "A,B" yields
                // @goods_id0 and @goods_id1, and goods_ids is rewritten to "@goods_id0,@goods_id1"
                // for the IN list.
                var goodsIdList = goods_ids.Split(',');
                var goodsPars = new List<IDbDataParameter> { Param("@oper_id", oper_id) };
                var goodsNames = new List<string>();
                for (int i = 0; i < goodsIdList.Length; i++)
                {
                    goodsNames.Add("@goods_id" + i);
                    goodsPars.Add(Param("@goods_id" + i, goodsIdList[i]));
                }
                goods_ids = string.Join(",", goodsNames);

                // Refreshes prices for every line in the customer's cart, not only the chosen
                // goods, inside the same transaction as the final read.
                var sql1 = @"select a.shopcart_id,a.goods_id,a.unit_no,dbo.FUNC_GET_ITEM_SALE_PRICE(@supcust_no,a.goods_id) as price
                              from tr_shopcart a with(nolock)
                              where a.open_id = @oper_id";
                var dt1 = Db.ExecuteToTable(sql1, new IDbDataParameter[] { Param("@supcust_no", supcust_no), Param("@oper_id", oper_id) });

                var sql2 = "";
                foreach (DataRow dr in dt1.Rows)
                {
                    sql2 += $"update tr_shopcart set price='{dr["price"]}',amount=qty * {dr["price"]} where shopcart_id='{dr["shopcart_id"]}';";
                }
                Db.ExecuteScalar(sql2);

                // This join has no nolock hint on goods, unlike GetAll. Only rows whose goods_id
                // is in the parameterized list are returned.
                var sql = @"select a.shopcart_id,a.row_index,a.goods_id,b.goods_no,b.goods_name,b.small_img_url,'" + Appsetting.B2B_Imgsvr + @"' + b.small_img_url as small_img_full_url
                            ,a.price,a.amount,a.qty,b.unit_no,isnull(a.remark, '') remark
                            from tr_shopcart a with(nolock)
                            left join goods b on a.goods_id = b.goods_id
                            where a.open_id = @oper_id and a.goods_id in (" + goods_ids + ") ";
                dt = Db.ExecuteToTable(sql, goodsPars.ToArray());
                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }

            return dt;
        }

        /// <summary>
        /// 删除购物车一个商品
        /// </summary>
        /// <param name="shopcart_id"></param>
        public void Delete(decimal shopcart_id)
        {
            // Removes one cart line by its id without checking the owning customer. A missing id
            // deletes nothing.
            string sql = $"delete from tr_shopcart where shopcart_id='{shopcart_id}' ";
            Db.ExecuteScalar(sql);


        }

        /// <summary>
        /// 购物车商品数量减一
        /// </summary>
        /// <param name="shopcart"></param>
        /// <param name="count"></param>
        public void DeleteQtyOne(tr_shopcart shopcart, out decimal count, string oper_id, string cus_level)
        {
            string sql = "";
            try
            {
                // Finds the customer's line for this goods. If several rows match, only the first
                // is changed.
                sql = "select shopcart_id,qty from tr_shopcart where goods_id = @goods_id and open_id=@oper_id";
                DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", shopcart.goods_id), Param("@oper_id", oper_id) });
                if (!dt.Any())
                {
                    throw new RenritroException("该商品已失效！");
                }
                //得到购物车id和数量
                string shopcart_id = dt.Rows[0]["shopcart_id"].ToString();
                // A qty that does not parse becomes 0, so the decrement below gives -1 and the
                // line is deleted.
                decimal.TryParse(dt.Rows[0]["qty"].ToString(), out decimal qty);

                qty--;
                // A line whose quantity would reach 0 is removed rather than kept at zero. For
                // example, qty 1 becomes 0, the row is deleted and count comes back 0.
                if (qty <= 0)
                {
                    qty = 0;
                    sql = $"delete from tr_shopcart where shopcart_id = '{shopcart_id}' ";
                    Db.ExecuteScalar(sql);
                }
                else
                {
                    // The decrement and the amount reduction are done in SQL from the stored
                    // values, so amount drops by exactly one unit price.
                    sql = $"update tr_shopcart set qty=qty -1,amount=amount-price where shopcart_id = '{shopcart_id}' ";
                    Db.ExecuteScalar(sql);
                }
                // count is the quantity read before the update minus one, not re-read from the
                // database.
                count = qty;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ShopCartService->DeleteQtyOne(0)", ex.ToString(), sql, oper_id);
                throw ex;
            }
        }

        /// <summary>
        /// 购物车商品数量加一
        /// </summary>
        /// <param name="shopcart"></param>
        /// <param name="count"></param>
        public void AddQtyOne(tr_shopcart shopcart, out decimal count, string oper_id, string cus_level, int merId, string supcust_no)
        {
            string sql = "";
            try
            {
                // Same open-cart rule as add: rows whose trans_no is null or 1.
                sql = "select * from tr_shopcart where goods_id=@goods_id and open_id=@oper_id and isnull(trans_no,1)=1 ";
                DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", shopcart.goods_id), Param("@oper_id", oper_id) });
                if (!dt.Any()) //购物车不存在添加
                {
                    //查找商品表品编号
                    sql = "select a.goods_id,a.goods_name,dbo.FUNC_GET_ITEM_SALE_PRICE(@supcust_no,a.goods_id) as price from goods a with(nolock) where a.goods_id=@goods_id";
                    DataTable dt2 = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@supcust_no", supcust_no), Param("@goods_id", shopcart.goods_id) });
                    if (dt2.Rows.Count == 0)
                    {
                        throw new RenritroException("该商品不存在！");
                    }

                    decimal price = Conv.ToDecimal(dt2.Rows[0]["price"]);
                    if (price <= 0) throw new RenritroException($"客户[{oper_id}] 商品[{dt2.Rows[0]["goods_name"]}]价格异常");

                    // A newly created line always starts at quantity 1, whatever qty the caller
                    // passed in shopcart.
                    shopcart.qty = 1;
                    sql = $@"insert into tr_shopcart (mc_id,open_id,row_index,goods_id,price,qty,amount,create_time,trans_no) 
                         select '{merId}',@oper_id,isnull(max(row_index),0)+1,@goods_id,'{price}','{shopcart.qty}','{shopcart.qty * price}',getdate(),1 
                         from tr_shopcart where mc_id='{merId}' and open_id=@oper_id and isnull(trans_no,1)=1 ";
                    Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", shopcart.goods_id) });
                    count = shopcart.qty;
                    return;
                }

                // Increments an existing line by one unit and its stored price. count is the
                // previously read qty plus one, so qty 4 returns 5.
                sql = $"update tr_shopcart set qty=qty+1,amount=amount+price where shopcart_id='{dt.Rows[0]["shopcart_id"]}' ";
                Db.ExecuteScalar(sql);
                decimal.TryParse(dt.Rows[0]["qty"].ToString(), out decimal qty);
                count = qty + 1;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ShopCartService->AddQtyOne(0)", ex.ToString(), sql, oper_id);
                throw ex;
            }
        }

        /// <summary>
        /// 根据列表添加到购物车
        /// 合并处理
        /// </summary>
        /// <param name="lst"></param>
        public void AddList(List<tr_shopcart> lst, int merId, string oper_id, string cus_level, string supcust_no)
        {
            // Merges a list into the cart in one transaction. New goods are inserted at the
            // customer's price, while goods already in the cart get their quantity added at the
            // price stored on the row.
            string ides = "";
            string sql = "";

            try
            {
                Db.BeginTran();

                // rowIndex starts at the current maximum row_index and increases once per
                // processed item. Skipped items do not advance it.
                int rowIndex = GetRowIndex(merId, oper_id);
                foreach (var item in lst)
                {
                    sql = "select * from tr_shopcart where goods_id=@goods_id and open_id=@oper_id";
                    DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", item.goods_id), Param("@oper_id", oper_id) });

                    if (!dt.Any())//不存在购物车，添加使用价格 指定客户的价格，如果有的话
                    {
                        //查询单价
                        sql = "select goods_id,dbo.FUNC_GET_ITEM_SALE_PRICE(@supcust_no,goods_id) as price from goods where goods_id = @goods_id ";
                        DataTable dt2 = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@supcust_no", supcust_no), Param("@goods_id", item.goods_id) });
                        if (!dt2.Any())
                        {
                            // Goods that do not exist are skipped silently instead of aborting the
                            // whole list.
                            continue;
                        }
                        decimal price = Conv.ToDecimal(dt2.Rows[0]["price"]);
                        sql = $@"insert into tr_shopcart (mc_id,open_id,row_index,goods_id,price,qty,amount,create_time) 
                        values('{merId}',@oper_id,'{rowIndex}',@goods_id,'{price}','{item.qty}','{item.qty * price}',getdate())";
                        Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", item.goods_id) });
                    }
                    else//存在购物车，在原来的价格上加。修改使用原价格。
                    {
                        string shopcart_id = dt.Rows[0]["shopcart_id"].ToString();
                        // isnull guards let a row with null qty, amount or price still accumulate.
                        // For example, stored qty 2 at price 5 plus item.qty 3 gives qty 5 and
                        // adds 15 to amount.
                        sql = $"update tr_shopcart set qty=isnull(qty,0)+{item.qty} ,amount=isnull(amount,0)+(isnull(price,0)*{item.qty}) where shopcart_id='{shopcart_id}' ";
                        Db.ExecuteScalar(sql);
                    }
                    ides += item.goods_id + ",";
                    rowIndex++;
                }
                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 根据列表添加到购物车
        /// </summary>
        /// <param name="lst"></param>
        public void AddCarList(List<tr_shopcart> lst, int merId, string oper_id, string cus_level, string supcust_no)
        {
            // Like AddList, except that an existing line's quantity is replaced rather than added
            // to.
            string ides = "";
            string sql = "";
            try
            {
                Db.BeginTran();

                int rowIndex = GetRowIndex(merId, oper_id);
                foreach (var item in lst)
                {
                    // The price is looked up before checking the cart, so missing goods are
                    // skipped before any cart query runs.
                    sql = "select goods_id,dbo.FUNC_GET_ITEM_SALE_PRICE(@supcust_no,goods_id) as price from goods where goods_id = @goods_id";
                    DataTable dt = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@supcust_no", supcust_no), Param("@goods_id", item.goods_id) });
                    if (!dt.Any())
                    {
                        continue;
                    }
                    decimal price = Conv.ToDecimal(dt.Rows[0]["price"]);

                    sql = "select * from tr_shopcart where goods_id=@goods_id and open_id=@oper_id";
                    DataTable dt2 = Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@goods_id", item.goods_id), Param("@oper_id", oper_id) });

                    if (!dt2.Any())//不存在购物车，添加使用价格 指定客户的价格，如果有的话
                    {
                        sql = $@"insert into tr_shopcart (mc_id,open_id,row_index,goods_id,price,qty,amount,create_time) 
                        values('{merId}',@oper_id,'{rowIndex}',@goods_id,'{price}','{item.qty}','{item.qty * price}',getdate())";
                        Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id), Param("@goods_id", item.goods_id) });
                    }
                    else//存在购物车，直接使用新的数量和价格。
                    {

                        string shopcart_id = dt2.Rows[0]["shopcart_id"].ToString();
                        // Sets qty to the new quantity and amount to qty times the freshly
                        // looked-up price. The row's price column is not updated.
                        sql = $"update tr_shopcart set qty='{item.qty}' ,amount='{item.qty * price}' where shopcart_id='{shopcart_id}' ";
                        Db.ExecuteScalar(sql);
                    }
                    ides += item.goods_id + ",";
                    rowIndex++;
                }
                Db.CommitTran();
            }
            catch (Exception)
            {
                Db.RollBackTran();
                throw;
            }
            finally
            {
                Db.CloseConn();
            }
        }

        /// <summary>
        /// 购物车序号
        /// </summary>
        /// <param name="merId"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public int GetRowIndex(int merId, string oper_id)
        {
            // Returns the current highest row_index for this merchant and customer, or 0 when the
            // cart is empty because of isnull. For example, rows 1, 2 and 5 give 5. The fallback
            // of 1 is used only when the result cannot be parsed as an int.
            string sql = $"select isnull(max(row_index),0) row_index from tr_shopcart where mc_id='{merId}' and open_id=@oper_id";
            object row = Db.ExecuteScalar(sql, new IDbDataParameter[] { Param("@oper_id", oper_id) });
            if (int.TryParse(row?.ToString(), out int row_index))
            {
                return row_index;
            }
            return 1;
        }

    }
}
