/*
 * Maps the customer view's number and password columns.
 */
namespace Db.DbModels
{
    /// <summary>
    /// 客户视图
    /// </summary>
    public class v_customer
    {
        public string cus_no { get; set; }

        public string cus_pwd { get; set; }
    }
}
