namespace Db.DbModels
{
    /// <summary>
    /// 供应商/客户档案，supcust_flag：S 供应商，C 客户
    /// </summary>
    public class bi_t_supcust_info
    {
        public string supcust_no { get; set; }

        public string sup_name { get; set; }
    }
}
