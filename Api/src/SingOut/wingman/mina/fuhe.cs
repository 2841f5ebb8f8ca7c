/*
 * Review endpoints without a login requirement. Batch numbers, customers, items with differences,
 * check flows and basket types are read through FuHeService and written under list. Three upload
 * methods deserialize one JSON object, stamp oper_date with the server's current time as text, and
 * save it. FuHeService is built without GetDBContext, so _Db stays null and error logs from this
 * class carry no SQL text.
 */
using Api.BLL.wingman;
using System;
using Db.DbModels;
using Newtonsoft.Json;
using Api.Model.wingman;
using Api.Helper.Attributes;

namespace Api.SingOut.wingman.mina
{
    public class fuhe : BaseService
    {
        FuHeService bll;
        public fuhe()
        {
            bll = new FuHeService();
        }

  
        /// <summary>
        /// 获取复核备次
        /// </summary>
        /// <param name="datarow">行数</param>
        [NotNull]
        public void GetBc_no(string datarow)
        {
            // datarow is passed through as text to the service.
            Sing("list", bll.GetBc_no(datarow));
        }

        ///<summary>
        /// 获取客户人员信息
        /// </summary>
        /// <param name="bc_no">备次编号</param>
        /// <param name="cust_no">查询关键字</param>
        /// <param name="datarow">行数</param>
        public void GetCustList([NotNull]string bc_no,string cust_no,[NotNull]string datarow)
        {
            // cust_no is the optional filter; bc_no and datarow carry NotNull.
            Sing("list", bll.GetCustList(bc_no, cust_no, datarow));
        }
        /// <summary>
        /// 获取存在差异的商品信息
        /// </summary>
        /// <param name="bc_no">备次编号</param>
        /// <param name="cust_no">人员编号</param>
        [NotNull]
        public void GetIteminCust(string bc_no, string cust_no)
        {
            Sing("list", bll.GetIteminCust(bc_no, cust_no));
        }
        /// <summary>
        /// 获取分类存在差异的商品信息
        /// </summary>
        /// <param name="bc_no">备次编号</param>
        /// <param name="item_class">商品分类</param>
        /// <param name="cust_no">人员编号</param>
        [NotNull]
        public void GetIteminClass(string bc_no, string item_class,string cust_no)
        {
            // Narrows the difference list by item_class as well as batch and person.
            Sing("list", bll.GetIteminClass(bc_no, item_class,cust_no));
        }

        /// <summary>
        /// 获取小分复核标记流水
        /// </summary> 
        /// <param name="bc_no">备次编号</param>  
        /// <param name="cust_no">人员编号</param>  
        [NotNull]
        public void GetCheckFlow(string bc_no, string cust_no)
        {
            Sing("list", bll.GetCheckFlow(bc_no, cust_no));
        }
        /// <param name="list">JSON</param>
        [NotNull]
        public void Uploadfuhedetails(string list)
        {
            // list holds one JSON object, not an array.
            var model = JsonConvert.DeserializeObject<ot_weighing_check_flow>(list);
            // DateTime.Now.ToString() follows the server's current culture, so the stored text
            // format depends on it.
            model.oper_date = DateTime.Now.ToString();
            bll.Uploadfuhedetails(model);
        }
        /// <summary>
        /// 获取篮筐类型分类
        /// </summary>
        public void GetBasketType()
        {
            Sing("list", bll.GetBasketType());
        }
        /// <summary>
        /// 登记篮筐详情
        /// </summary>
        /// <param name="list">JSON</param>
        [NotNull]
        public void UploaDbasketdetails(string list)
        {
            // UploaDbasketdetails and UploadBasketdetails differ only by letter case and call
            // different service methods; the t value must match the exact spelling because the
            // method lookup is case-sensitive.
            var model = JsonConvert.DeserializeObject<Basket>(list);
            model.oper_date = DateTime.Now.ToString();
            bll.UploaDbasketdetails(model);
        }
        /// <summary>
        /// 登记历史篮筐流水有没有登记过
        /// </summary>
        /// <param name="list">JSON</param>
        [NotNull]
        public void UploadBasketdetails(string list)
        {
            var model = JsonConvert.DeserializeObject<Basket>(list);
            // Stamped the same way as the other uploads before saving.
            model.oper_date = DateTime.Now.ToString();
            bll.UploadBasketdetails(model);
        }
    }
}
