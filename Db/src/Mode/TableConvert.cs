/*
 * Turns every row of a DataTable into a T through DBContext.DataRowToModel and collects the
 * results in row order.
 */
using System.Collections.Generic;
using System.Data;

namespace Db.Mode
{
    /// <summary>
    /// DataTable 转实体列表，每行按 DBContext.DataRowToModel 映射
    /// </summary>
    public static class TableConvert<T>
    {
        public static List<T> ConvertToList(DataTable dt)
        {
            List<T> list = new List<T>();
            // An empty table gives an empty list, not null.
            foreach (DataRow row in dt.Rows)
            {
                list.Add(DBContext.DataRowToModel<T>(row));
            }
            return list;
        }
    }
}
