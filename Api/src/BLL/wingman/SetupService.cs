/*
 * Reads and saves per-operator settings in the sa_t_oper_setup table, keyed by oper_id. Get
 * returns the matching rows as a DataTable. Insert works as an upsert: it first loads the
 * operator's existing row, then updates that row's bqsize only when the value differs, or inserts
 * a new row when none exists. Both methods use parameterized queries through the DBContext passed
 * in at construction.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Api.Helper;
using Api.Helper.Exceptions;

namespace Api.BLL.wingman
{
    public class SetupService
    {
        readonly Db.DBContext Db;

        public SetupService(Db.DBContext _Db)
        {
            Db = _Db;
        }
        
        /// <summary>
        /// A null oper_id is sent as an empty string, so it matches only rows whose oper_id is
        /// empty.
        /// </summary>
        public DataTable Get(string oper_id)
        {
            var sql = "select * from sa_t_oper_setup where oper_id=@oper_id";
            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@oper_id", oper_id ?? "") });
        }
        
        public void Insert(Db.DbModels.sa_t_oper_setup param)
        {
            var sql = @"select * from sa_t_oper_setup 
            where oper_id=@oper_id";
            
            var m = Db.ExecuteToModel<Db.DbModels.sa_t_oper_setup>(sql,
                new IDbDataParameter[] { new SqlParameter("@oper_id", param.oper_id ?? "") });

            // 如果存在，更新其中的信息
            if (m != null)
            {
                // Only bqSize is compared and written, so a stored "10" and a new "10" cause no
                // database write at all.
                if (m.bqSize != param.bqSize)
                {
                    sql = @"update sa_t_oper_setup set bqsize = @bqsize where oper_id = @oper_id";
                    // ExecuteToTable also runs the update and insert statements here, and its
                    // returned table is discarded.
                    Db.ExecuteToTable(sql, new IDbDataParameter[]
                    {
                        new SqlParameter("@bqsize", param.bqSize ?? ""),
                        new SqlParameter("@oper_id", param.oper_id ?? "")
                    });
                }
            }
            else
            {
                // A new row gets only oper_id and bqsize, and a null bqSize is stored as an empty
                // string.
                sql = @"insert into sa_t_oper_setup(oper_id,bqsize)
                  values(@oper_id,@bqsize)";
                Db.ExecuteToTable(sql, new IDbDataParameter[]
                {
                    new SqlParameter("@oper_id", param.oper_id ?? ""),
                    new SqlParameter("@bqsize", param.bqSize ?? "")
                });
            }
        }
    }
}
