/*
 * Reads the merchant table into the model class of the same name; Select applies no filter, so
 * which row comes back depends on ExecuteToModel.
 */
using Db.DbModels;
using Db;
using Api.Helper;
using Api.Model.b2b;

namespace Api.BLL.b2b.DAL_N
{
    /// <summary>
    ///   sys_acc 的摘要说明
    /// </summary>
    public class sys_acc
    {

        private readonly DBContext Db;

        public sys_acc(DBContext _Db)
        {
            this.Db = _Db;
        }

        public Api.Model.b2b.sys_acc Select()
        {
            string sql = @"select * from merchant ";
            var model = Db.ExecuteToModel<Api.Model.b2b.sys_acc>(sql);
            return model;
        }

    }
}
