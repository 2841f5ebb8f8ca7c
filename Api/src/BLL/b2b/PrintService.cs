/*
 * Returns every column of the print_template_child rows whose id matches, passing the id as a
 * parameter and sending a null id as an empty string.
 */
using Db;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Api.BLL.b2b
{
    public class PrintService
    {
        readonly DBContext Db;

        public PrintService(DBContext _Db)
        {
            Db = _Db;
        }

        public DataTable Get_Template(string id)
        {
            string sql = @"select *
            from print_template_child
            where id = @id";

            return Db.ExecuteToTable(sql, new IDbDataParameter[] { new SqlParameter("@id", id ?? "") });
        }
    }
}
