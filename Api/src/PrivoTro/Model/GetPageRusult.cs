/*
 * One page of query results as a DataTable, with the total row count, page number and page size
 * kept alongside.
 */
using System.Data;

namespace PrivoTro.Model
{
    public class GetPageRusult
    {
        public DataTable Dt { get; set; }
        /// <summary>
        /// 总条数
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 第几页
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// 每页条数
        /// </summary>
        public int Size { get; set; }
    }
}
