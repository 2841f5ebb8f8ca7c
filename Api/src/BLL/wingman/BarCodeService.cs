/*
 * Looks up traceability data for a scanned item through the injected DBContext, building one
 * result model from several SQL queries. BarcodeGetItemCertificate runs a single query over
 * purchase orders ('P') to get item, supplier and voucher data. GetFlow first finds the sales-side
 * ('S') order line for the batch and pick barcode, and throws if there is none. It then fills
 * purchase, certificate, factory, warehousing, inspection, vehicle and distribution fields on that
 * same object, each from the first row of its own query. Every parameter goes through Param, so a
 * null argument is sent as an empty string.
 */
using System.Data;
using System.Data.SqlClient;
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using Db;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 获取扫描记录业务
    /// </summary>
    public class BarCodeService
    {
        private readonly DBContext Db;

        public BarCodeService(DBContext _Db)
        {
            Db = _Db;
        }

        /// <summary>
        /// Null becomes "", which pairs with the isnull(col, '') comparisons in the queries: a null
        /// argument then matches rows whose column is null or empty rather than matching nothing.
        /// </summary>
        private static IDbDataParameter Param(string name, string value)
        {
            return new SqlParameter(name, value ?? "");
        }

        public GetVercherMod BarcodeGetItemCertificate(string barcode,string batch_num)
        {
            // The line is found by pick barcode or by batch number, and only purchase orders
            // (trans_no 'P') are searched. When a barcode is null, Param sends "", so only lines
            // whose pick_barcode is literally empty match on that side.
            var barcodeSql = @"select c.item_no,
                   c.item_name,
                   e.supcust_no as sup_no,
                   e.sup_name,
                   d.voucher_url1,
                   d.voucher_url2,
                   d.voucher_url3,
                   d.voucher_url4,
                   d.voucher_no,
                   d.ms_other
            from co_t_order_child as a
                     inner join co_t_order_main as b on a.sheet_no = b.sheet_no
                     inner join bi_t_item_info as c on a.item_no = c.item_no
                     inner join ot_safe_account_flow as d on c.item_no = d.item_no
                     inner join bi_t_supcust_info as e on b.sup_no = e.supcust_no
            where (a.pick_barcode = @barcode or a.batch_num = @batch_num)
              and b.trans_no = 'P'";

            // Without a batch number only the barcode matches, not every line with an empty batch.
            var scanInfo = Db.ExecuteToModel<GetVercherMod>(barcodeSql,
                new[] { Param("@barcode", barcode), new SqlParameter("@batch_num", string.IsNullOrEmpty(batch_num) ? (object)System.DBNull.Value : batch_num) });
            return scanInfo;
        }
        
        
        public GetFlowMod GetFlow(string batch_num,string stock_batch_num, string pick_barcode)
        {
            // Both keys must match. Null columns are read as empty, so a batch-only scan
            // (pick_barcode "") matches a line that has no pick barcode. The CONVERT rounds
            // in_price to two decimals as sale_price.
            var barcodeSql = @"select a.item_no,
                   a.sheet_no,
                   a.unit_no,
                   CONVERT(DECIMAL(13, 2), a.in_price) as sale_price,
                   b.item_name,
                   c.sup_no                            as supcust_no
            from co_t_order_child as a
                     inner join bi_t_item_info as b on a.item_no = b.item_no
                     inner join co_t_order_main as c on a.sheet_no = c.sheet_no
            where isnull(a.batch_num, '') = @batch_num
              and isnull(a.pick_barcode, '') = @pick_barcode
              and c.trans_no = 'S'";

            var barcodescanInfo = Db.ExecuteToModel<GetFlowMod>(barcodeSql,
                new[] { Param("@batch_num", batch_num), Param("@pick_barcode", pick_barcode) });
            // Every later step writes into barcodescanInfo and reads its supcust_no, so it stops
            // here when the sales line is missing.
            if (barcodescanInfo == null) throw new RenritroException(RestType.RestCant, "条码不存在");

            // Filtered only by batch_num, not by pick barcode. The left join keeps the order row
            // when the customer has no car, so the car columns can be null even when a row is
            // returned.
            var carSql = @"select a.sheet_no,
                   a.sup_no,
                   b.sup_name,
                   a.order_man,
                   b.sup_addr,
                   sup_man,
                   c.item_no,
                   d.car_id,
                   d.car_type,
                   d.car_name,
                   d.car_phone
            from co_t_order_main as a
                     inner join bi_t_supcust_info as b on a.sup_no = b.supcust_no
                     inner join co_t_order_child as c on a.sheet_no = c.sheet_no
                     left join bi_t_supcust_car as d on b.car_id = d.car_id
            where isnull(c.batch_num, '') = @batch_num
              and a.trans_no = 'S';";

            // Queried here but only read in the distribution step near the end of the method.
            var carTable = Db.ExecuteToTable(carSql, new[] { Param("@batch_num", batch_num) });

            // Purchase side ('P'), limited to supplier flag 'S'. The approver name comes through a
            // left join, so oper_name may be null while the sheet is found.
            var purchaseSql = @"select a.sheet_no, a.order_man, a.oper_date, a.sup_no,
            b.sup_man, b.sup_name, d.oper_name
            from co_t_order_main as a
                     inner join bi_t_supcust_info as b on a.sup_no = b.supcust_no
                     inner join co_t_order_child as c on a.sheet_no = c.sheet_no
                     left join sa_t_operator_i as d on a.approve_man = d.oper_id
            where isnull(c.batch_num, '') = @batch_num
              and b.supcust_flag = 'S'
              and a.trans_no = 'P';";

            var purchaseTable = Db.ExecuteToTable(purchaseSql, new[] { Param("@batch_num", batch_num) });
            // The certificate and factory steps are nested here, so with no purchase row Pz_HG and
            // the factory_url fields stay unset.
            if (purchaseTable.Rows.Count > 0)
            {
                barcodescanInfo.Cg_Sheet_no = ValueHelper.FirstOrDefault(purchaseTable, "sheet_no");
                barcodescanInfo.Cg_man =
                    ValueHelper.FirstOrDefault(purchaseTable, "oper_name");
                barcodescanInfo.Cg_date =
                    ValueHelper.ToDateTime(ValueHelper.FirstOrDefault(purchaseTable, "oper_date"));
                barcodescanInfo.Cg_sup_name =
                    ValueHelper.FirstOrDefault(purchaseTable, "sup_name");
                barcodescanInfo.Cg_sup_man =
                    ValueHelper.FirstOrDefault(purchaseTable, "sup_man");

                // Subquery a holds the stock batch and b holds the batch, joined on 1 = 1, so each
                // a row is paired with every b row. Because the join is a LEFT JOIN from a, the
                // result is empty when the stock batch has no record, even if the batch does.
                var certtificateSql = @"select a.produce_date as pdate1,
                           a.valid_date   as vdate1,
                           a.img_url1     as url1,
                           b.produce_date as pdate2,
                           b.valid_date   as vdate2,
                           b.img_url1     as url2,
                           a.factory_no   as factory_no1,
                           b.factory_no   as factory_no2
                    from (select produce_date, valid_date, img_url1, factory_no
                          from ic_t_batch_info
                          where isnull(batch_no, '') = @stock_batch_num) as a
                             LEFT JOIN
                         (select produce_date, valid_date, img_url1, factory_no
                          from ic_t_batch_info
                          where isnull(batch_no, '') = @batch_num) as b on 1 = 1 ";

                var certtificateTable = Db.ExecuteToTable(certtificateSql,
                    new[] { Param("@stock_batch_num", stock_batch_num), Param("@batch_num", batch_num) });
                if (certtificateTable.Rows.Count > 0)
                {
                    // The columns are passed stock batch first (url1) and then batch (url2). The
                    // dates below use the same order, so they are read from the same source as the
                    // URL.
                    if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefaults(certtificateTable, new[] { "url1", "url2" })))
                    {
                        // Stored image paths are relative and are prefixed with the image server
                        // base from settings.
                        barcodescanInfo.Pz_HG =
                            Appsetting.Imgsvr + ValueHelper.FirstOrDefaults(certtificateTable, new[] { "url1", "url2" });
                        barcodescanInfo.Pz_HG_produce_date =
                            ValueHelper.ToDateTime(ValueHelper.FirstOrDefaults(certtificateTable,
                                new[] { "pdate1", "pdate2" }));
                        barcodescanInfo.Pz_HG_valid_date =
                            ValueHelper.ToDateTime(ValueHelper.FirstOrDefaults(certtificateTable,
                                new[] { "vdate1", "vdate2" }));
                    }

                    // Rows are scanned in order, checking factory_no1 before factory_no2 within
                    // each row, and the first non-blank value wins. Example: if row 0 has
                    // factory_no1 null and factory_no2 "F2", factory becomes "F2" and the loop
                    // stops.
                    var factory = "";
                    for (int i = 0; i < certtificateTable.Rows.Count; i++)
                    {
                        // A null column is returned as DBNull, whose ToString() is empty, so it
                        // counts as blank here.
                        if (!string.IsNullOrWhiteSpace((certtificateTable.Rows[i]["factory_no1"] ?? "").ToString()))
                        {
                            factory = certtificateTable.Rows[i]["factory_no1"].ToString();
                            break;
                        }

                        if (!string.IsNullOrWhiteSpace((certtificateTable.Rows[i]["factory_no2"] ?? "").ToString()))
                        {
                            factory = certtificateTable.Rows[i]["factory_no2"].ToString();
                            break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(factory))
                    {
                        // The factory must have supplier flag C or P and is_factory '1'. The left
                        // join still returns a row, with null vouchers, when it has no std record.
                        // Ordering by flow_id desc puts the highest flow_id first, which is the
                        // row that FirstOrDefault reads.
                        var factorywarrantySql = @"select b.flow_id,voucher_url1,voucher_url2,voucher_url3,a.sup_name 
                        from bi_t_supcust_info as a
                        left join ot_safe_account_std as b on a.supcust_no = b.supcust_no
                        where a.supcust_no = @factory and (a.supcust_flag = 'C' or a.supcust_flag = 'P') and is_factory = '1'
                        order by b.flow_id desc;";

                        var factorywarrantyTable = Db.ExecuteToTable(factorywarrantySql,
                            new[] { Param("@factory", factory) });
                        if (factorywarrantyTable.Rows.Count > 0)
                        {
                            // Each voucher URL is set only when non-blank, so a blank column
                            // leaves that field as it was.
                            if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url1")))
                            {
                                barcodescanInfo.factory_url1 =
                                    Appsetting.Imgsvr + ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url1");
                            }

                            if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url2")))
                            {
                                barcodescanInfo.factory_url2 =
                                    Appsetting.Imgsvr + ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url2");
                            }

                            if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url3")))
                            {
                                barcodescanInfo.factory_url3 =
                                    Appsetting.Imgsvr + ValueHelper.FirstOrDefault(factorywarrantyTable, "voucher_url3");
                            }
                        }
                    }
                }
            }

            // A store record is matched when its batch equals either batch number. Only the first
            // row is used, and the left joins let a missing branch or operator come back as null.
            var warehousingSql = @"select a.sheet_no,
                       a.oper_date,
                       b.branch_man,
                       b.branch_name,
                       a.supcust_no,
                       a.approve_man,
                       d.oper_name,
                       e.oper_name as deal_man
                from ic_t_inout_store_master as a
                         left join bi_t_branch_info as b on a.branch_no = b.branch_no
                         inner join ic_t_inout_store_detail as c on a.sheet_no = c.sheet_no
                         left join sa_t_operator_i as d on a.approve_man = d.oper_id
                         left join bi_t_people_info as e on a.deal_man = e.oper_id
                where (isnull(c.batch_num, '') = @batch_num or isnull(c.batch_num, '') = @stock_batch_num);";

            var warehousingTable = Db.ExecuteToTable(warehousingSql,
                new[] { Param("@batch_num", batch_num), Param("@stock_batch_num", stock_batch_num) });
            if (warehousingTable.Rows.Count > 0)
            {
                // Rk_man takes the approver's name. Rk_sup_name takes the branch name rather than
                // a supplier name.
                barcodescanInfo.Rk_Sheet_no = ValueHelper.FirstOrDefault(warehousingTable, "sheet_no");
                barcodescanInfo.Rk_man = ValueHelper.FirstOrDefault(warehousingTable, "oper_name");
                barcodescanInfo.Rk_date =
                    ValueHelper.ToDateTime(ValueHelper.FirstOrDefault(warehousingTable, "oper_date"));
                barcodescanInfo.Rk_sup_name =
                    ValueHelper.FirstOrDefault(warehousingTable, "branch_name");
                // deal_man is the handler's name from bi_t_people_info.
                barcodescanInfo.Rk_sup_man =
                    ValueHelper.FirstOrDefault(warehousingTable, "deal_man");
            }

            // Keyed on the customer of the sales order found at the start (c.sup_no aliased as
            // supcust_no).
            var inspectionSql = @"select b.sup_name, a.oper_date, a.voucher_url1, a.voucher_url2, a.voucher_url4, a.voucher_url5
                from ot_safe_account_std as a
                         inner join bi_t_supcust_info as b on a.supcust_no = b.supcust_no
                where a.supcust_no = @supcust_no;";

            var inspectionTable = Db.ExecuteToTable(inspectionSql,
                new[] { Param("@supcust_no", barcodescanInfo.supcust_no) });
            if (inspectionTable.Rows.Count > 0)
            {
                // No sheet number applies to this section, so it is set to empty.
                barcodescanInfo.Pz_sheet_no = "";
                barcodescanInfo.Pz_man = ValueHelper.FirstOrDefault(inspectionTable, "sup_name");
                barcodescanInfo.Pz_date =
                    ValueHelper.ToDateTime(ValueHelper.FirstOrDefault(inspectionTable, "oper_date"));
                // voucher_url4 is checked after voucher_url1, so when both are present Pz_YY ends
                // up with url4. For example, url1 "a.jpg" and url4 "b.jpg" give Imgsvr + "b.jpg".
                if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(inspectionTable, "voucher_url1")))
                {
                    barcodescanInfo.Pz_YY =
                        Appsetting.Imgsvr + ValueHelper.FirstOrDefault(inspectionTable, "voucher_url1");
                }

                if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(inspectionTable, "voucher_url4")))
                {
                    barcodescanInfo.Pz_YY =
                        Appsetting.Imgsvr + ValueHelper.FirstOrDefault(inspectionTable, "voucher_url4");
                }

                // Same precedence as above: voucher_url5 overrides voucher_url2 for Pz_XK.
                if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(inspectionTable, "voucher_url2")))
                {
                    barcodescanInfo.Pz_XK =
                        Appsetting.Imgsvr + ValueHelper.FirstOrDefault(inspectionTable, "voucher_url2");
                }

                if (!string.IsNullOrWhiteSpace(ValueHelper.FirstOrDefault(inspectionTable, "voucher_url5")))
                {
                    barcodescanInfo.Pz_XK =
                        Appsetting.Imgsvr + ValueHelper.FirstOrDefault(inspectionTable, "voucher_url5");
                }
            }

            // Runs whenever the car query returned a row, even if its car columns are null from
            // the left join.
            if (carTable.Rows.Count > 0)
            {
                barcodescanInfo.Car_no = ValueHelper.FirstOrDefault(carTable, "car_id");
                barcodescanInfo.Car_type = ValueHelper.FirstOrDefault(carTable, "car_type");
                barcodescanInfo.Car_name = ValueHelper.FirstOrDefault(carTable, "car_name");
                barcodescanInfo.Car_phone = ValueHelper.FirstOrDefault(carTable, "car_phone");

                // Detail lines for either batch are read. The b columns are filled only when the
                // line's batch equals the stock batch, and the c columns only when it equals the
                // batch. This WHERE compares batch_num directly without isnull, so lines with a
                // null batch never match.
                var retSql = @"select 
                   a.sheet_no,
                   b.sup_name,
                   b.sup_man,
                   b.sup_addr,
                   c.sup_name as sup_name2,
                   c.sup_man  as sup_man2,
                   c.sup_addr as sup_addr2
                from sm_t_salesheet_detail as a
                         left join (select sheet_no, sup_name, sup_man, sup_addr
                                    from sm_t_salesheet as a1
                                             inner join bi_t_supcust_info as b1 on a1.cust_no = b1.supcust_no
                ) as b on a.sheet_no = b.sheet_no and isnull(a.batch_num,'') = @stock_batch_num
                         left join (select sheet_no, sup_name, sup_man, sup_addr
                                    from sm_t_salesheet as a1
                                             inner join bi_t_supcust_info as b1 on a1.cust_no = b1.supcust_no
                ) as c on a.sheet_no = c.sheet_no and isnull(a.batch_num,'') = @batch_num
                where (a.batch_num = @stock_batch_num or a.batch_num = @batch_num)";

                var retTable = Db.ExecuteToTable(retSql,
                    new[] { Param("@stock_batch_num", stock_batch_num), Param("@batch_num", batch_num) });
                if (retTable.Rows.Count > 0)
                {
                    barcodescanInfo.Fx_sheet_no = ValueHelper.FirstOrDefault(retTable, "sheet_no");
                    // The name pairs are passed stock-batch columns first, matching the b/c split
                    // in the query above.
                    barcodescanInfo.Fx_sup_name =
                        ValueHelper.FirstOrDefaults(retTable, new[] { "sup_name", "sup_name2" });
                    barcodescanInfo.Fx_man =
                        ValueHelper.FirstOrDefaults(retTable, new[] { "sup_man", "sup_man2" });
                    barcodescanInfo.Fx_address =
                        ValueHelper.FirstOrDefaults(retTable, new[] { "sup_addr", "sup_addr2" });
                }
            }

            // Sections whose query found no row keep the model's default values.
            return barcodescanInfo;
        }
    }
}
