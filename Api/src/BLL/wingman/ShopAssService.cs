/*
 * Reads sale sheets and their lines, and records how a store received them: received quantities go
 * into the sm_t_salesheet_recpay_main and sm_t_salesheet_recpay_detail tables, sign-offs go into
 * sm_t_salesheet_receive, and difference reports and supplier statement links are stored as well.
 * Every method works through the one DBContext held in Db. The three quantity-saving methods take
 * the static flowIdLock, call BeginTran, then CommitTran or RollBackTran, and call CloseConn in
 * their finally block. The read queries show receipt data through isnull(rd.real_qnty, ...) and
 * show sign status through counts of receive rows, so the writes here decide what those reads
 * return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using Db.DbModels;

namespace Api.BLL.wingman
{
    /// <summary>
    /// Delivery-sheet queries and the writes behind receiving, signing off and reporting
    /// differences.
    /// </summary>
    public class ShopAssService
    {
        /// <summary>
        /// The transaction methods call BeginTran, CommitTran, RollBackTran and CloseConn on this
        /// same instance, so every statement between BeginTran and CommitTran runs on this one
        /// context.
        /// </summary>
        readonly Db.DBContext Db;

        /// <summary>
        /// The caller supplies the context, and the service keeps it for its whole lifetime.
        /// </summary>
        public ShopAssService(Db.DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Because the value is typed as object, numbers and dates pass through unchanged. Only
        /// null is replaced.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            // Every null parameter value becomes an empty string, never DBNull, so nulls are
            // stored and compared as empty text.
            return new SqlParameter(name, value ?? "");
        }

        /// <summary>
        /// 获取销售单
        /// </summary>
        public DataTable GetSaleSheet(DateTime start_time, DateTime end_time, string oper_id, string supcust_no)
        {
            // Lists sheets for the given customer or for any customer linked to the operator in
            // sa_t_mobile_data_main. Signed sheets (sign_count > 0) sort first, then newest.
            var sql = @"SELECT s.sheet_no,
                   b.branch_no,
                   b.branch_name,
                   s.cust_no,
                   c.sup_name,
                   CONVERT(DECIMAL(13, 2), s.total_amount) total_amount,
                   s.approve_flag,
                   CONVERT(varchar(100), s.oper_date, 11) as oper_date,
                   COUNT(DISTINCT d.item_no)               item_num,
                   (case when e.sign_count > 0 then 1 else 0 end) as is_sign_for
            FROM Dbo.sm_t_salesheet s
                     LEFT JOIN Dbo.sm_t_salesheet_detail d ON d.sheet_no = s.sheet_no
                     LEFT JOIN Dbo.bi_t_branch_info b ON b.branch_no = s.branch_no
                     LEFT JOIN Dbo.bi_t_supcust_info c ON c.supcust_no = s.cust_no AND c.supcust_flag = 'C'
                     LEFT JOIN (select sheet_no, count(*) as sign_count
                                from sm_t_salesheet_receive
                                group by sheet_no) e on e.sheet_no = s.sheet_no
            WHERE (s.cust_no=@supcust_no OR EXISTS(select * from sa_t_mobile_data_main as dd
                        where s.cust_no = dd.supcust_no and dd.oper_id = @oper_id))
            AND (s.oper_date BETWEEN @start_time AND @end_time)
            GROUP BY s.sheet_no,b.branch_no,b.branch_name,s.cust_no,c.sup_name,s.total_amount,s.approve_flag,s.oper_date,e.sign_count
            ORDER BY e.sign_count desc,s.oper_date DESC, s.sheet_no";
            // BETWEEN includes both ends, so a sheet dated exactly at either bound is listed. An
            // empty supcust_no still returns the sheets of customers linked to oper_id through the
            // EXISTS branch.
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                Param("@supcust_no", supcust_no),
                Param("@oper_id", oper_id),
                Param("@start_time", start_time.ToMinTime()),
                Param("@end_time", end_time.ToMaxTime())
            });
        }

        /// <summary>
        /// 获取销售单明细
        /// </summary>
        public DataTable GetSaleSheetDetail(string sheet_no, string keyword, out int flag)
        {

            // 查询该单号的签收记录数
            var sqlss = @"select *
            from sm_t_salesheet_receive
            where sheet_no = @sheet_no";

            // flag is the number of receive rows for the sheet; zero means it has not been signed.
            flag = Db.ExecuteToList<sm_t_salesheet_receive>(sqlss,
                new IDbDataParameter[] { Param("@sheet_no", sheet_no) }).Count();
            
            // real_qnty falls back to sale_qnty until a received quantity is saved for the line.
            var sql = @"SELECT d.flow_id,
                   d.sheet_no,
                   m.approve_flag,
                   d.item_no,
                   i.item_subno,
                   d.barcode,
                   i.item_name,
                   i.unit_no,
                   i.item_size,
                   CONVERT(DECIMAL(13, 2), d.sale_price)                         sale_price,
                   CONVERT(DECIMAL(13, 2), d.sale_qnty)                          sale_qnty,
                   CONVERT(DECIMAL(13, 2), d.sale_money)                         sale_money,
                   CONVERT(DECIMAL(13, 2), d.ret_qnty)                           ret_qnty,
                   CONVERT(DECIMAL(13, 2), isnull(rd.real_qnty, d.sale_qnty)) as real_qnty,
                   d.other5
            FROM sm_t_salesheet_detail d
                     LEFT JOIN sm_t_salesheet_recpay_detail rd ON d.sheet_no = rd.sheet_no
                and d.sheet_sort = rd.sheet_sort
                     LEFT JOIN sm_t_salesheet m ON m.sheet_no = d.sheet_no
                     LEFT JOIN bi_t_item_info i ON i.item_no = d.item_no
            WHERE d.sheet_no = @sheet_no
              AND (i.item_name LIKE '%' + @keyword + '%' OR i.item_subno LIKE '%' + @keyword + '%' OR d.item_no LIKE '%' + @keyword + '%')
            ORDER BY d.sheet_no, d.item_no";
            // Param turns a null keyword into an empty one, so each pattern becomes '%%' and every
            // line of the sheet matches through d.item_no. Any % or _ typed into the keyword acts
            // as a LIKE wildcard.
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                Param("@sheet_no", sheet_no),
                Param("@keyword", keyword)
            });
        }

        /// <summary>
        /// Callers must pass at least one sheet number, or the Substring below fails on an empty
        /// list.
        /// </summary>
        public DataTable GetSaleSheetDetails(List<string> sheet_no)
        {

            // Holds one SqlParameter per sheet number, in list order. Its Count also supplies the
            // numeric suffix of the next parameter name.
            var parameters = new List<IDbDataParameter>();
            // Grows into a comma-terminated list such as "@sheet_no0,@sheet_no1,". The trailing
            // comma is cut off by the Substring call inside the SQL text.
            string sheet_no_list = "";
            // Duplicate sheet numbers get separate parameters. IN treats them as one value, so a
            // duplicate adds no extra rows.
            sheet_no.ForEach(x =>
            {
                // Each sheet gets its own numbered parameter, for example @sheet_no0,@sheet_no1,
                // so the IN list stays parameterised.
                var name = "@sheet_no" + parameters.Count;
                // Only parameter names are placed into the SQL text. The sheet numbers themselves
                // are sent as values.
                parameters.Add(Param(name, x));
                sheet_no_list += name + ",";
            });
            // When the sale line has no barcode or name of its own, the item master's value is
            // used. The barcodes column joins all of the item's barcodes with commas; for example,
            // the subquery yields ",A,B" and stuff removes the first character, giving "A,B". An
            // item with no rows in bi_t_item_barcode gets NULL. Because FOR XML PATH is used,
            // characters such as & are XML-escaped in the joined text.
            var sql = $@"SELECT d.flow_id,
                                   d.sheet_no,
                                   m.approve_flag,
                                   d.item_no,
                                   i.item_subno,
                                   (case when isnull(d.barcode,'') = '' then i.barcode else d.barcode end)          barcode,
                                   (case when isnull(d.item_name, '') = '' then i.item_name else d.item_name end)   item_name,
                                   d.unit_no,
                                   i.item_size,
                                   CONVERT(DECIMAL(13, 2), d.sale_price)                                            sale_price,
                                   CONVERT(DECIMAL(13, 2), d.sale_qnty)                                             sale_qnty,
                                   CONVERT(DECIMAL(13, 2), d.sale_money)                                            sale_money,
                                   CONVERT(DECIMAL(13, 2), d.ret_qnty)                                              ret_qnty,
                                   CONVERT(DECIMAL(13, 2), isnull(rd.real_qnty, d.sale_qnty)) as                    real_qnty,
                                   d.other5,
                                   barcodes = (
                                       stuff(
                                               (select ',' + barcode from bi_t_item_barcode as aa where aa.item_no = d.item_no for xml path('')), 1,
                                               1, '')
                                       )
                            FROM sm_t_salesheet_detail d
                                     LEFT JOIN bi_t_item_info i ON i.item_no = d.item_no
                                     LEFT JOIN sm_t_salesheet_recpay_detail rd ON d.sheet_no = rd.sheet_no
                                and d.sheet_sort = rd.sheet_sort
                                     LEFT JOIN sm_t_salesheet m ON m.sheet_no = d.sheet_no
                            WHERE d.sheet_no in ({sheet_no_list.Substring(0, sheet_no_list.Length - 1)})
                            ORDER BY d.sheet_no, d.item_no";
            // SqlParameter binds by name, so the order of the array does not matter to the query.
            return Db.ExecuteToTable(sql, parameters.ToArray());
        }

        /// <summary>
        /// 扫码查询
        /// </summary>
        public DataTable BarCodeToSaleSheet(string barcode)
        {
            // Matches only the barcode stored on the sale line, not the extra barcodes in
            // bi_t_item_barcode. There is no date, sheet or customer filter, so lines from every
            // sheet carrying that barcode are returned.
            var sql = @"SELECT d.flow_id,
                   d.sheet_no,
                   m.approve_flag,
                   d.item_no,
                   i.item_subno,
                   i.item_name,
                   i.unit_no,
                   i.item_size,
                   CONVERT(DECIMAL(13, 2), d.sale_price)                         sale_price,
                   CONVERT(DECIMAL(13, 2), d.sale_qnty)                          sale_qnty,
                   CONVERT(DECIMAL(13, 2), d.sale_money)                         sale_money,
                   CONVERT(DECIMAL(13, 2), d.ret_qnty)                           ret_qnty,
                   CONVERT(DECIMAL(13, 2), isnull(rd.real_qnty, d.sale_qnty)) as real_qnty,
                   d.other5
            FROM sm_t_salesheet_detail d
                     LEFT JOIN sm_t_salesheet_recpay_detail rd ON d.sheet_no = rd.sheet_no
                and d.sheet_sort = rd.sheet_sort
                     LEFT JOIN sm_t_salesheet m ON m.sheet_no = d.sheet_no
                     LEFT JOIN bi_t_item_info i ON i.item_no = d.item_no
            where d.barcode = @barcode";

            // When no line carries the barcode, an empty table is returned rather than an
            // exception.
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@barcode", barcode) });
        }

        /// <summary>
        /// 根据商品条码，查询供应商
        /// </summary>
        public DataTable ItemNo(string barcode)
        {
            // Returns one row per item that has this barcode, which can be none, one or several.
            string sql = "select sup_no from bi_t_item_info where barcode=@barcode";
            // The returned table holds only the sup_no column, and Check reads that column by
            // name.
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { Param("@barcode", barcode) });
        }

        /// <summary>
        /// 保存异常核验信息
        /// </summary>
        public void Check(co_t_store_accept_diff diff)
        {
            //根据条码查询供应商
            var dt = ItemNo(diff.barcode);
            // When several items share the barcode, the loop leaves sup_no set to the last row's
            // value. When no item matches, diff.sup_no keeps whatever the caller sent.
            foreach (DataRow dr in dt.Rows)
            {
                diff.sup_no = dr["sup_no"].ToString();
            }

            //计算差异数量
            diff.diff_qty = diff.out_qty - diff.real_qty;

            // diff_qty is out_qty minus real_qty. For example, 10 sent and 8 received stores 2.
            // Receiving more than was sent stores a negative number.
            string sql = @"insert into co_t_store_accept_diff(branch_no,sup_no,item_no,barcode,out_qty,real_qty,diff_qty,img_url)
                         values(@branch_no,@sup_no,@item_no,@barcode,@out_qty,
                        @real_qty,@diff_qty,@img_url)";
            // The insert is run through ExecuteScalar, and its return value is not used.
            Db.ExecuteScalar(sql, new IDbDataParameter[]
            {
                Param("@branch_no", diff.branch_no),
                Param("@sup_no", diff.sup_no),
                Param("@item_no", diff.item_no),
                Param("@barcode", diff.barcode),
                Param("@out_qty", diff.out_qty),
                Param("@real_qty", diff.real_qty),
                Param("@diff_qty", diff.diff_qty),
                Param("@img_url", diff.img_url)
            });
        }

        /// <summary>
        /// 修改销售单商品数量
        /// </summary>
        public void ModifItemQty(sm_t_salesheet_detail detail)
        {
            // The shared lock stops two calls in this process from reading the same max(flow_id)
            // and inserting duplicate ids. It has no effect across processes.
            lock (flowIdLock)
            {
                // The transaction starts inside the lock, so the max(flow_id) read and the insert
                // that uses it commit before another call in this process can read the maximum.
                Db.BeginTran();
                try
                {
                    // Finds the sale line by the flow_id the caller sends. The rest of the
                    // caller's object supplies only sale_qnty.
                    string sql = "SELECT * FROM Dbo.sm_t_salesheet_detail WHERE flow_id=@flow_id";
                    var sellShee = Db.ExecuteToModel<sm_t_salesheet_detail>(sql,
                        new IDbDataParameter[] { Param("@flow_id", detail.flow_id) });
                    // An empty sheet_no is rejected the same way as a missing line, since neither
                    // can be tied to a sheet.
                    if (sellShee == null || string.IsNullOrEmpty(sellShee.sheet_no))
                    {
                        // The exception is thrown inside the try, so the catch rolls back and
                        // rethrows it unchanged.
                        throw new RenritroException("当前id无效");
                    }

                    // The sheet header provides branch, customer, operator, date and num fields,
                    // which are copied onto a new receipt header.
                    var shee = Db.ExecuteToModel<sm_t_salesheet>(
                        "SELECT * FROM Dbo.sm_t_salesheet WHERE sheet_no=@sheet_no",
                        new IDbDataParameter[] { Param("@sheet_no", sellShee.sheet_no) });

                    //保存/更新
                    var sqlrm = "select * from sm_t_salesheet_recpay_main where sheet_no = @sheet_no;";
                    // Only the first row returned for the sheet is used as its receipt header.
                    var sm_t_salesheet_recpay_main = Db.ExecuteToModel<Db.DbModels.sm_t_salesheet_recpay_main>(sqlrm,
                        new IDbDataParameter[] { Param("@sheet_no", sellShee.sheet_no) });
                    // Creates the receipt header on first edit only, so later edits of the sheet
                    // reuse it.
                    if (sm_t_salesheet_recpay_main == null)
                    {
                        // 新增
                        sm_t_salesheet_recpay_main = new Db.DbModels.sm_t_salesheet_recpay_main()
                        {
                            sheet_no = sellShee.sheet_no,
                            voucher_no = sellShee.voucher_no ?? "",
                            branch_no = shee.branch_no,
                            cust_no = shee.cust_no,
                            oper_id = shee.oper_id,
                            oper_date = shee.oper_date,
                            memo = "",
                            approve_man = "",
                            approve_flag = '0',
                            num1 = shee.num1,
                            num2 = shee.num2,
                            num3 = shee.num3,
                            create_time = System.DateTime.Now,
                            update_time = System.DateTime.Now
                        };
                        // The header insert runs inside the same transaction as the line write
                        // below, so a later failure removes it too.
                        Db.Insert(sm_t_salesheet_recpay_main);
                    }

                    // The match uses sheet number and item number. The first receipt line found
                    // for that item is the one updated, whatever its sheet_sort.
                    var recPayDetail = Db.ExecuteToModel<sm_t_salesheet_recpay_detail>(@"select * from 
            sm_t_salesheet_recpay_detail where sheet_no = @sheet_no and item_no = @item_no;",
                        new IDbDataParameter[]
                        {
                            Param("@sheet_no", shee.sheet_no),
                            Param("@item_no", sellShee.item_no)
                        });
                    // The first entry for an item on the sheet inserts a detail row. Later entries
                    // overwrite real_qnty.
                    if (recPayDetail == null)
                    {
                        // 新增
                        decimal.TryParse(Db.ExecuteScalar("select max(flow_id) from sm_t_salesheet_recpay_detail")
                            ?.ToString(), out var flowId);
                        // When the table is empty, the max does not parse and flowId stays 0, so
                        // the first id is 1. With a current maximum of 41, the new line gets 42.
                        flowId += 1;
                        // The received quantity is taken from the sale_qnty field of the caller's
                        // object. All other values are copied from the stored sale line, so the
                        // caller cannot change them.
                        var sm_t_salesheet_recpay_detail = new sm_t_salesheet_recpay_detail()
                        {
                            flow_id = flowId,
                            sheet_no = sellShee.sheet_no,
                            sheet_sort = sellShee.sheet_sort,
                            voucher_no = sellShee.voucher_no ?? "",
                            item_no = sellShee.item_no,
                            real_qnty = detail.sale_qnty,
                            other1 = sellShee.other1,
                            other2 = sellShee.other2,
                            other3 = sellShee.other3,
                            other4 = sellShee.other4,
                            num1 = sellShee.num1,
                            num2 = sellShee.num2,
                            num3 = sellShee.num3,
                            num4 = sellShee.num4,
                        };
                        // The new line keeps sheet_sort, which the read queries use to join it
                        // back to its sale line.
                        Db.Insert(sm_t_salesheet_recpay_detail);
                    }
                    else
                    {
                        // 更新
                        Db.ExecuteScalar(@"update sm_t_salesheet_recpay_detail set real_qnty = @real_qnty
                where flow_id = @flow_id;", new IDbDataParameter[]
                        {
                            Param("@real_qnty", detail.sale_qnty),
                            Param("@flow_id", recPayDetail.flow_id)
                        });
                    }

                    // After commit, the header and the line become visible together.
                    Db.CommitTran();
                }
                catch (Exception ex)
                {
                    // The rollback also removes a receipt header inserted earlier in this call.
                    Db.RollBackTran();
                    // A bare throw passes the original exception and stack trace to the caller.
                    throw;
                }
                finally
                {
                    // The connection is closed after either commit or rollback.
                    Db.CloseConn();
                }
            }
        }

        /// <summary>
        /// 修改销售单 验收数量
        /// </summary>
        public void ModifItemQtyRange(string sheet_no, string voucher_no, List<sm_t_salesheet_detail> detail)
        {
            // Always inserts a new header and new detail rows, so calling it twice for one sheet
            // duplicates them.
            lock (flowIdLock)
            {
                // The transaction is opened before the header and line reads, so those reads run
                // on the transaction's connection.
                Db.BeginTran();

                // Loads the sheet header whose fields are copied onto the new receipt header and
                // the receive row.
                var shee = Db.ExecuteToModel<sm_t_salesheet>(
                    "SELECT * FROM Dbo.sm_t_salesheet WHERE sheet_no=@sheet_no",
                    new IDbDataParameter[] { Param("@sheet_no", sheet_no) });

                // This list stays empty when no details are given. The header and the receive row
                // are still written, so the sheet becomes signed with no receipt lines.
                var swapDetails = new List<sm_t_salesheet_detail>();

                // An empty detail list skips the lookup, because an empty IN list would be invalid
                // SQL.
                if (detail.Any())
                {
                    // Uses the same numbered-parameter pattern as GetSaleSheetDetails, producing
                    // names such as @flow_id0 and @flow_id1.
                    var parameters = new List<IDbDataParameter>();
                    // Comma-terminated list of parameter names. The Substring below trims the last
                    // comma.
                    string flow_id = "";
                    detail.ForEach(x =>
                    {
                        var name = "@flow_id" + parameters.Count;
                        parameters.Add(Param(name, x.flow_id));
                        flow_id += name + ",";
                    });
                    // The lookup is not limited to sheet_no, so a flow_id from another sheet is
                    // still loaded.
                    string sql = "select * from sm_t_salesheet_detail WHERE flow_id in (" +
                                 flow_id.Substring(0, flow_id.Length - 1) + ")";
                    // Only flow_ids that exist come back. Caller entries with unknown ids produce
                    // no line, because the loop walks this list and not the caller's.
                    swapDetails = Db.ExecuteToList<sm_t_salesheet_detail>(sql, parameters.ToArray());
                }

                try
                {
                    // 新增
                    var sm_t_salesheet_recpay_main = new sm_t_salesheet_recpay_main()
                    {
                        sheet_no = sheet_no,
                        voucher_no = voucher_no,
                        branch_no = shee.branch_no,
                        cust_no = shee.cust_no,
                        oper_id = shee.oper_id,
                        oper_date = shee.oper_date,
                        memo = "",
                        approve_man = "",
                        approve_flag = '0',
                        num1 = shee.num1,
                        num2 = shee.num2,
                        num3 = shee.num3,
                        create_time = System.DateTime.Now,
                        update_time = System.DateTime.Now
                    };
                    // The header's voucher_no comes from the argument, not from the sheet.
                    Db.Insert(sm_t_salesheet_recpay_main);


                    // The maximum is read once, and ++maxFlow numbers the lines in order. For
                    // example, a maximum of 41 and three lines gives ids 42, 43 and 44.
                    decimal.TryParse(Db.ExecuteScalar("select max(flow_id) from sm_t_salesheet_recpay_detail")?.ToString(), out var maxFlow);

                    // Lines are inserted in the order the database returned them, so the ids
                    // follow that order and not the caller's list.
                    foreach (var swap in swapDetails)
                    {
                        // Matches the caller's entry to the stored line by flow_id so the quantity
                        // the caller entered can be taken from it.
                        sm_t_salesheet_detail fy = detail.FirstOrDefault(x => x.flow_id == swap.flow_id);
                        // real_qnty takes the caller's ret_qnty field. task_flow_id keeps the sale
                        // line's flow_id, and sheet_no is forced to the argument sheet.
                        var sm_t_salesheet_recpay_detail = new sm_t_salesheet_recpay_detail()
                        {
                            flow_id = ++maxFlow,
                            sheet_no = shee.sheet_no,
                            sheet_sort = swap.sheet_sort,
                            voucher_no = swap.voucher_no ?? "",
                            task_flow_id = swap.flow_id,
                            item_no = swap.item_no,
                            real_qnty = fy.ret_qnty,
                            other1 = swap.other1,
                            other2 = swap.other2,
                            other3 = swap.other3,
                            other4 = swap.other4,
                            num1 = swap.num1,
                            num2 = swap.num2,
                            num3 = swap.num3,
                            num4 = swap.num4,
                            batch_num = swap.batch_num,
                        };
                        // Each insert joins the open transaction, so a failure on any line undoes
                        // the header and every earlier line.
                        Db.Insert(sm_t_salesheet_recpay_detail);
                    }

                    #region add by erp

                    // Writing the receive row inside the transaction means the sheet counts as
                    // signed only if the quantities also commit.
                    string signsql =
                        "INSERT INTO sm_t_salesheet_receive (sheet_no,cust_no,open_id,oper_date,remark) VALUES (@sheet_no,@cust_no,@open_id,@oper_date,'1')";
                    // open_id is filled from the sheet's oper_id, and remark is fixed at '1'.
                    Db.ExecuteScalar(signsql, new IDbDataParameter[]
                    {
                        Param("@sheet_no", shee.sheet_no),
                        Param("@cust_no", shee.cust_no),
                        Param("@open_id", shee.oper_id),
                        Param("@oper_date", shee.oper_date)
                    });

                    #endregion

                    // The commit makes the header, the lines and the receive row visible together.
                    Db.CommitTran();
                    // The log is written only after a successful commit, so a failed call leaves
                    // no entry here.
                    LogHelper.WriteLog(
                        "ShopAssService -> ModifItemQtyRange()", "操作sm_t_salesheet_recpay_main", sheet_no);
                }
                catch (Exception ex)
                {
                    // The rollback undoes the header, the lines and the receive row written so
                    // far.
                    Db.RollBackTran();
                    throw;
                }
                finally
                {
                    // Runs after commit or rollback. Statements before the try are not covered by
                    // this block.
                    Db.CloseConn();
                }
            }
        }

        /// <summary>
        /// 修改销售单 验收数量
        /// </summary>
        public void ModifItemQtyRange2(List<string> sheet_no, List<sm_t_salesheet_detail> detail, string img_url)
        {
            // Shares the lock with the other quantity-saving methods, since all three allocate ids
            // in sm_t_salesheet_recpay_detail.
            lock (flowIdLock)
            {
                // Sheets are signed in one transaction; any failure rolls back every sheet.
                Db.BeginTran();

                var swapDetails = new List<sm_t_salesheet_detail>();
                // The sheets loaded here decide which image and receive rows are written. Sheet
                // numbers that are not found are skipped.
                var sms_t_salesheet = new List<sm_t_salesheet>();

                // The sheet lookup is inside the try, so an empty sheet_no list makes Substring
                // throw and the catch rolls back.
                try
                {
                    var sheetParameters = new List<IDbDataParameter>();
                    // Becomes a list such as "@sheet_no0,@sheet_no1,". The trailing comma is
                    // removed before the IN clause.
                    string sheet_nos = "";
                    sheet_no.ForEach(x =>
                    {
                        var name = "@sheet_no" + sheetParameters.Count;
                        sheetParameters.Add(Param(name, x));
                        sheet_nos += name + ",";
                    });
                    // Only parameter names are joined into the statement, so the sheet numbers
                    // stay parameterised.
                    string sql = "select * from sm_t_salesheet WHERE sheet_no in (" +
                                 sheet_nos.Substring(0, sheet_nos.Length - 1) + ")";
                    sms_t_salesheet = Db.ExecuteToList<sm_t_salesheet>(sql, sheetParameters.ToArray());

                    // Without details, no receipt lines or headers are written. Every loaded sheet
                    // still gets an image row and a receive row.
                    if (detail.Any())
                    {
                        var flowParameters = new List<IDbDataParameter>();
                        string flow_id = "";
                        detail.ForEach(x =>
                        {
                            var name = "@flow_id" + flowParameters.Count;
                            flowParameters.Add(Param(name, x.flow_id));
                            flow_id += name + ",";
                        });
                        // Loads the stored sale lines for the caller's flow_ids across all sheets
                        // in one query.
                        sql = "select * from sm_t_salesheet_detail WHERE flow_id in (" +
                              flow_id.Substring(0, flow_id.Length - 1) + ")";
                        swapDetails = Db.ExecuteToList<sm_t_salesheet_detail>(sql, flowParameters.ToArray());

                        // Read under flowIdLock, like the other quantity-saving methods, so concurrent
                        // calls don't read the same max(flow_id).
                        decimal.TryParse(
                            Db.ExecuteScalar("select max(flow_id) from sm_t_salesheet_recpay_detail")?.ToString(), out var maxFlow);

                        // Each stored line gets the next id in turn, starting from maxFlow plus
                        // one.
                        foreach (var swap in swapDetails)
                        {
                            // Finds the caller's entry for this line so its ret_qnty can be used
                            // as the received quantity.
                            sm_t_salesheet_detail fy = detail.FirstOrDefault(x => x.flow_id == swap.flow_id);
                            // Unlike ModifItemQtyRange, sheet_no comes from the stored sale line,
                            // so each line lands on its own sheet.
                            var sm_t_salesheet_recpay_detail = new sm_t_salesheet_recpay_detail()
                            {
                                flow_id = ++maxFlow,
                                sheet_no = swap.sheet_no,
                                sheet_sort = swap.sheet_sort,
                                voucher_no = swap.voucher_no ?? "",
                                task_flow_id = swap.flow_id,
                                item_no = swap.item_no,
                                real_qnty = fy.ret_qnty,
                                other1 = swap.other1,
                                other2 = swap.other2,
                                other3 = swap.other3,
                                other4 = swap.other4,
                                num1 = swap.num1,
                                num2 = swap.num2,
                                num3 = swap.num3,
                                num4 = swap.num4,
                                batch_num = swap.batch_num,
                            };
                            // Inserts join the open transaction and are undone if any later step
                            // throws.
                            Db.Insert(sm_t_salesheet_recpay_detail);
                        }

                        // Writes one header per sheet that has detail lines; sheets with no lines get
                        // only the image and the receive row.
                        var groups = detail.GroupBy(x => x.sheet_no).ToList();

                        // Groups by the sheet_no the caller set on each detail, not by the stored
                        // line. For example, details marked S1, S1 and S2 give two headers.
                        foreach (var item in groups)
                        {
                            // Takes the header fields from the sheet loaded above whose number
                            // equals the group key.
                            sm_t_salesheet ss = sms_t_salesheet.FirstOrDefault(x => x.sheet_no == item.Key);
                            // voucher_no is left empty here, while ModifItemQtyRange sets it from
                            // its argument.
                            var sm_t_salesheet_recpay_main = new sm_t_salesheet_recpay_main()
                            {
                                sheet_no = item.Key,
                                voucher_no = "",
                                branch_no = ss.branch_no,
                                cust_no = ss.cust_no,
                                oper_id = ss.oper_id,
                                oper_date = ss.oper_date,
                                memo = "",
                                approve_man = "",
                                approve_flag = '0',
                                num1 = ss.num1,
                                num2 = ss.num2,
                                num3 = ss.num3,
                                create_time = System.DateTime.Now,
                                update_time = System.DateTime.Now
                            };
                            // One header is inserted for each group. Nothing here checks for an
                            // existing header for the same sheet.
                            Db.Insert(sm_t_salesheet_recpay_main);
                        }
                    }

                    #region add by erp

                    // Collects one INSERT statement per loaded sheet so the whole batch runs in a
                    // single call.
                    string sign = "";
                    var signParameters = new List<IDbDataParameter>();
                    // The index keeps each sheet's parameter names unique within the batch.
                    int index = 0;
                    foreach (var item in sms_t_salesheet)
                    {
                        // Every loaded sheet gets an image row with the same img_url.
                        sm_t_salesheet_recpay_img img = new sm_t_salesheet_recpay_img()
                        {
                            sheet_no = item.sheet_no,
                            img_url = img_url
                        };
                        // The image insert also joins the transaction, so the images are undone on
                        // rollback.
                        Db.Insert(img, "id");

                        // All receive inserts go as one batch, with parameter names indexed per sheet.
                        sign +=
                            $"INSERT INTO sm_t_salesheet_receive (sheet_no,cust_no,open_id,oper_date,remark) VALUES (@sheet_no{index},@cust_no{index},@open_id{index},@oper_date{index},'1');";
                        // For example, with two sheets the batch uses @sheet_no0 through
                        // @oper_date0 for the first and @sheet_no1 through @oper_date1 for the
                        // second.
                        signParameters.Add(Param("@sheet_no" + index, item.sheet_no));
                        signParameters.Add(Param("@cust_no" + index, item.cust_no));
                        signParameters.Add(Param("@open_id" + index, item.oper_id));
                        signParameters.Add(Param("@oper_date" + index, item.oper_date));
                        // The index advances only after all four parameters for this sheet are
                        // added, so the names in the SQL and the parameters stay in step.
                        index++;
                    }

                    // Every receive row is written by this one command inside the transaction.
                    Db.ExecuteScalar(sign, signParameters.ToArray());

                    #endregion

                    // Commits the lines, headers, images and receive rows of every sheet together.
                    Db.CommitTran();
                }
                catch (Exception ex)
                {
                    // Rolls back every sheet's writes, including those made before the failing
                    // step.
                    Db.RollBackTran();
                    throw;
                }
                finally
                {
                    // The connection is closed after either outcome.
                    Db.CloseConn();
                }
            }
        }

        /// <summary>
        /// 签收
        /// </summary>
        public void SignForSheet(string sheet_no)
        {
            // Runs without a transaction. Each statement stands on its own.
            var sql = "SELECT * FROM Dbo.sm_t_salesheet WHERE sheet_no=@sheet_no";
            var ss = Db.ExecuteToModel<sm_t_salesheet>(sql, new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
            // An unknown sheet number is reported to the caller instead of being signed.
            if (ss == null)
            {
                throw (new Exception("单号不存在"));
            }

            // An existing receive row from any source, including the quantity-saving methods,
            // counts as signed.
            var sqlss = "select * from sm_t_salesheet_receive where sheet_no = @sheet_no ";
            var smsr = Db.ExecuteToModel<sm_t_salesheet_receive>(sqlss,
                new IDbDataParameter[] { Param("@sheet_no", sheet_no) });
            // Signs only once; if a receive row already exists, nothing is done.
            if (smsr == null)
            {
                string signsql = @"INSERT INTO sm_t_salesheet_receive (sheet_no,cust_no,open_id,oper_date,remark) 
            VALUES (@sheet_no,@cust_no,@open_id,@oper_date,'1')";
                // The customer, operator and date are copied from the sheet header, not taken from
                // the caller.
                Db.ExecuteScalar(signsql, new IDbDataParameter[]
                {
                    Param("@sheet_no", sheet_no),
                    Param("@cust_no", ss.cust_no),
                    Param("@open_id", ss.oper_id),
                    Param("@oper_date", ss.oper_date)
                });
            }
        }

        /// <summary>
        /// 核对实收数量
        /// </summary>
        public DataTable ShopVer(string barcode, string sheet_no)
        {
            // Returns one row per line of the sheet with that barcode. If the item appears on
            // several lines, several quantities come back.
            var sql = "select sale_qnty from sm_t_salesheet_detail where sheet_no=@sheet_no and barcode=@barcode";
            // Returns an empty table when the barcode is not on the sheet.
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                Param("@sheet_no", sheet_no),
                Param("@barcode", barcode)
            });
        }

        /// <summary>
        /// 获取供应商和门店的对账单
        /// </summary>
        public void GetSupCustVoucher(string supcust_no, out string voucher_url1, out string voucher_url2,
            out string voucher_url1_date, out string voucher_url2_date)
        {
            // The outputs get defaults first, so every out parameter is set even when no record
            // exists.
            voucher_url1 = "";
            voucher_url2 = "";
            // Dates stay null and URLs stay empty when the supplier has no record.
            voucher_url1_date = null;
            voucher_url2_date = null;

            // Only the first matching record is read.
            string sql = "select * from ot_safe_account_flow where supcust_no = @supcust_no";
            var m = Db.ExecuteToModel<ot_safe_account_flow>(sql,
                new IDbDataParameter[] { Param("@supcust_no", supcust_no) });
            if (m != null)
            {
                // The URLs are copied as stored.
                voucher_url1 = m.voucher_url1;
                voucher_url2 = m.voucher_url2;
                // The dates are formatted as yyyy-MM-dd text.
                voucher_url1_date = m.voucher_url1_date.ToString("yyyy-MM-dd");
                voucher_url2_date = m.voucher_url2_date.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// 新增门店、供应商的对账单
        /// </summary>
        public void AddSupCustVoucher(ot_safe_account_flow model)
        {
            string sql = "select * from ot_safe_account_flow where supcust_no = @supcust_no";
            var m = Db.ExecuteToModel<ot_safe_account_flow>(sql,
                new IDbDataParameter[] { Param("@supcust_no", model.supcust_no) });
            // A supplier without a record gets a new row. Otherwise its existing row is updated.
            if (m == null)
            {
                // New ids are max + 1. FlowId returns 0 on an empty table or on error, so the
                // first id is 1.
                model.flow_id = FlowId() + 1;
                // The whole model is inserted, including fields beyond the voucher columns.
                Db.Insert(model);
            }
            else
            {
                // Copying the stored id makes the update below target the existing row rather than
                // the caller's flow_id.
                model.flow_id = m.flow_id;
                // Only the voucher URL and date columns are updated, keyed by the existing
                // flow_id.
                Db.Update(model, "flow_id", "voucher_url1,voucher_url2,voucher_url1_date,voucher_url2_date");
            }
        }


        /// <summary>
        /// Because the lock is static, every instance of the service in the process shares it.
        /// </summary>
        private static readonly object flowIdLock = new object();

        /// <summary>
        /// Reads the largest flow_id in ot_safe_account_flow. Callers add one to get the next id.
        /// </summary>
        public int FlowId()
        {
            // Stays 0 if the query returns no rows or fails.
            int id = 0;
            try
            {
                // Max always returns exactly one row, holding NULL when the table is empty.
                string sql = $@"select Max(flow_id) as id from ot_safe_account_flow";
                DataTable dt = Db.ExecuteToTable(sql);
                // The loop returns on its first row, so it reads at most one value.
                foreach (DataRow dr in dt.Rows)
                {
                    // When there are no rows, Max returns DBNull, Convert throws, and the catch
                    // returns 0.
                    id = Convert.ToInt32(dr["id"]);
                    // With a maximum of 7 this returns 7, and AddSupCustVoucher then uses 8.
                    return id;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, becomes 0 instead of reaching the
                // caller.
                id = 0;
                return id;
            }

            // Reached only when the query returns no rows.
            return id;
        }
    }
}
