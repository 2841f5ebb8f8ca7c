/*
 * Reads and saves per-operator settings in sa_t_oper_setup, keyed by oper_id, through the injected
 * DBContext. Get returns that operator's rows as a DataTable. Insert reads the existing row first,
 * then inserts when none is found or rewrites bqsize only when it differs, so repeated calls
 * behave as an upsert. Null ids and sizes are always sent as empty strings.
 */
using Db;
using Db.DbModels;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.wingman
{
    /// <summary>
    /// 服务接口
    /// </summary>
    public class OperSetupService
    {
        private readonly DBContext Db;
        public OperSetupService(DBContext _Db)
        {
            this.Db = _Db;
        }
        /// <summary>
        /// 获取配置
        /// </summary>
        public DataTable Get(string oper_id)
        {
            string sql = $@"select * from sa_t_oper_setup where oper_id=@oper_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", oper_id ?? "")
            });

        }

        /// <summary>
        /// 新增一行数据
        /// </summary>
        public void Insert(sa_t_oper_setup param)
        {

            string isUpdateSql = $@"select * from sa_t_oper_setup where oper_id=@oper_id";
            // Loads the current row so Insert can choose between creating a row, updating it, or
            // doing nothing.
            var m = Db.ExecuteToModel<sa_t_oper_setup>(isUpdateSql, new IDbDataParameter[]
            {
                new SqlParameter("@oper_id", param.oper_id ?? "")
            });
            // No row or a blank stored oper_id both count as missing, so a new row is inserted.
            if (string.IsNullOrWhiteSpace(m?.oper_id))
            {
                string sql = $@"insert into sa_t_oper_setup(oper_id,bqsize)
                  values(@oper_id,@bqsize)";
                Db.ExecuteToTable(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@oper_id", param.oper_id ?? ""),
                    new SqlParameter("@bqsize", param.bqSize ?? "")
                });
            }
            else
            {
                // When the stored bqSize already equals the new one, no statement runs at all.
                if (m.bqSize != param.bqSize)
                {
                    //编辑
                    string updatesql = $@"update sa_t_oper_setup set bqsize = @bqsize where oper_id = @oper_id";
                    Db.ExecuteToTable(updatesql, new IDbDataParameter[]
                    {
                        new SqlParameter("@bqsize", param.bqSize ?? ""),
                        new SqlParameter("@oper_id", param.oper_id ?? "")
                    });
                }
            }
        }

    }
}
