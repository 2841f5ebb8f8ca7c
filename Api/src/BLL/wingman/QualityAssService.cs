/*
 * Records receiving quality-control checks in two tables: a header row in ot_qc_flow and a row of
 * measured quantities and rates in ot_qc_flow_detail, linked by flow_id. The caller inserts the
 * header with CreateQuality, then recovers its flow_id with FlowId by matching the same oper_date
 * and oper_id. That id goes into the detail DTO before CreatePesticidersidue runs, so the order
 * matters. QTable and PTable read one flow back, and OrdersTable lists every header newest first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 收货品控
    /// </summary>
    public class QualityAssService
    {
        private readonly DBContext Db;
        public QualityAssService(DBContext _Db)
        {
            this.Db = _Db;
        }

        /// <summary>
        /// 新增数据
        /// </summary>
        public void CreateQuality(ot_qc_flow dto)
        {
            // The insert omits flow_id, so the database supplies it, and FlowId must query for it
            // afterwards. The name is stored with one trailing space, so "Apple" is saved as
            // "Apple ".
            string sql = @"insert into ot_qc_flow( trans_no, item_no, barcode
                              , item_name, ex_reason, img_url, status, oper_id, oper_date)
        values ( @trans_no, @item_no, @barcode
               , @item_name + ' ', @ex_reason, @img_url
               , @status, @oper_id, @oper_date)";
            Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@trans_no", dto.trans_no ?? ""),
                new SqlParameter("@item_no", dto.item_no ?? ""),
                new SqlParameter("@barcode", dto.barcode ?? ""),
                new SqlParameter("@item_name", dto.item_name ?? ""),
                new SqlParameter("@ex_reason", dto.ex_reason ?? ""),
                new SqlParameter("@img_url", dto.img_url ?? ""),
                new SqlParameter("@status", dto.status ?? ""),
                new SqlParameter("@oper_id", dto.oper_id ?? ""),
                new SqlParameter("@oper_date", (object)dto.oper_date ?? "")
            });

        }
        /// <summary>
        /// 新增农残数据
        /// </summary>
        public void CreatePesticidersidue(ot_qc_flow_detail dto)
        {
            // flow_id must already hold the value returned by FlowId for this row to link to its
            // header.
            string sql = @"insert into ot_qc_flow_detail(flow_id, cg_qty, qc_unit, qc_qty, qc_rate, error_qty,
                              error_rate, sugar_rate, pest_qty, pest_rate, mildew_qty, mildew_rate, press_qty,
                              press_rate, bad_qty, bad_rate)
            values (   @flow_id, @cg_qty, @qc_unit, @qc_qty, @qc_rate
                   , @error_qty, @error_rate, @sugar_rate, @pest_qty
                   , @pest_rate, @mildew_qty, @mildew_rate
                   , @press_qty, @press_rate
                   , @bad_qty, @bad_rate)";
            // Text columns turn null into empty strings, while the nullable numeric measurements
            // become DBNull, so an unmeasured rate is stored as NULL rather than zero.
            Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@flow_id", dto.flow_id ?? ""),
                new SqlParameter("@cg_qty", (object)dto.cg_qty ?? DBNull.Value),
                new SqlParameter("@qc_unit", dto.qc_unit ?? ""),
                new SqlParameter("@qc_qty", (object)dto.qc_qty ?? DBNull.Value),
                new SqlParameter("@qc_rate", (object)dto.qc_rate ?? DBNull.Value),
                new SqlParameter("@error_qty", (object)dto.error_qty ?? DBNull.Value),
                new SqlParameter("@error_rate", (object)dto.error_rate ?? DBNull.Value),
                new SqlParameter("@sugar_rate", (object)dto.sugar_rate ?? DBNull.Value),
                new SqlParameter("@pest_qty", (object)dto.pest_qty ?? DBNull.Value),
                new SqlParameter("@pest_rate", (object)dto.pest_rate ?? DBNull.Value),
                new SqlParameter("@mildew_qty", (object)dto.mildew_qty ?? DBNull.Value),
                new SqlParameter("@mildew_rate", (object)dto.mildew_rate ?? DBNull.Value),
                new SqlParameter("@press_qty", (object)dto.press_qty ?? DBNull.Value),
                new SqlParameter("@press_rate", (object)dto.press_rate ?? DBNull.Value),
                new SqlParameter("@bad_qty", (object)dto.bad_qty ?? DBNull.Value),
                new SqlParameter("@bad_rate", (object)dto.bad_rate ?? DBNull.Value)
            });

        }

        /// <summary>
        /// 新增后的id
        /// </summary>
        public string FlowId(ot_qc_flow dto)
        {

            // The operator's own newest row for that time, as another may share the timestamp.
            string sql = @"select flow_id from ot_qc_flow where oper_date=@oper_date and oper_id=@oper_id order by flow_id desc";
            DataTable dt1 = Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_date", (object)dto.oper_date ?? ""),
                new SqlParameter("@oper_id", dto.oper_id ?? "")
            });
            // Takes flow_id from the first row, which after the descending sort is the highest id
            // matching that operator and time.
            return dt1.FirstOrDefault("flow_id");
        }

        public DataTable QTable(string flow_id)
        {
            // Returns only the header fields for a single flow, without any detail measurements.
            string sql = $@"select item_name,trans_no,img_url,oper_id,ex_reason from ot_qc_flow where flow_id=@flow_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@flow_id", flow_id ?? "")
            });
        }

        public DataTable PTable(string flow_id)
        {
            // The left join still returns the header when no detail row exists, with every b
            // column null. Several detail rows for one flow would each produce a separate row.
            string sql = $@"select a.item_no, a.item_name, a.img_url, b.*
            from ot_qc_flow AS a
                     left join ot_qc_flow_detail as b on a.flow_id = b.flow_id
            where a.flow_id = @flow_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@flow_id", flow_id ?? "")
            });
        }

        /// <summary>
        /// 订单界面的数据
        /// </summary>
        public DataTable OrdersTable()
        {
            // Has no filter or paging, so every header row in the table is returned.
            string sql = $@"select flow_id,item_name,oper_date,status,trans_no from ot_qc_flow order by oper_date desc";
            return Db.ExecuteToTable(sql);

        }

    }
}
