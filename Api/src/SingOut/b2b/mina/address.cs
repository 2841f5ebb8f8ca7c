/*
 * Address book endpoints for a logged-in customer, each passing its work to AddressService. A
 * cus_no supplied by the caller is compared with the session's oper_id, and RenritroCant is called
 * on a mismatch. Where no cus_no is taken, the session id goes to the service instead. The
 * class-level MustLogin attribute applies to every method.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;

namespace Api.SingOut.b2b.mina
{
    [MustLogin]
    public class address : BaseService
    {
        private readonly AddressService bll;

        public address()
        {
            bll = new AddressService(GetDBContext());
        }

        /// <summary>
        /// 新增
        /// </summary>
        [NotNull]
        public void add(string cus_no, string sname, string mobile, string address, string company)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            var model = new tr_address
            {
                cus_no = cus_no,
                sname = sname,
                mobile = mobile,
                address = address,
                company = company
            };
            // The service reports the new id through the out parameter, and that id is returned to
            // the client.
            int ads_id;
            bll.Add(model, out ads_id);
            Sing("ads_id", ads_id);
        }

        /// <summary>
        /// 修改
        /// </summary>
        [NotNull]
        public void change(int ads_id ,string sname, string mobile, string address, string company)
        {
            // cus_no comes from the session rather than the request, so the service receives the
            // caller's own id along with ads_id.
            var model = new tr_address
            {
                ads_id=ads_id,
                cus_no = _Oper.oper_id,
                sname = sname,
                mobile = mobile,
                address = address,
                company = company
            };
            bll.Change(model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        [NotNull]
        public void delete(int ads_id)
        {
            bll.Delete(ads_id, _Oper.oper_id);
        }

        /// <summary>
        /// 列表
        /// </summary>
        [NotNull]
        public void get_all([NotNull]string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            Sing("datas", bll.GetAll(cus_no));
        }

        /// <summary>
        /// 地址明细
        /// </summary>
        /// <param name="ads_id"></param>
        [NotNull]
        public void get_one(int ads_id)
        {
            tr_address ad = bll.SelectById(ads_id);
            // An address that belongs to another customer gets the same not-found message as a
            // missing one.
            if (ad.cus_no != _Oper.oper_id) throw new RenritroException("地址不存在！");
            Sing("ads_id", ad.ads_id);
            Sing("cus_no", ad.cus_no);
            Sing("sname", ad.sname);
            Sing("company", ad.company);
            Sing("mobile", ad.mobile);
            Sing("address", ad.address);
            Sing("is_default", ad.is_default);
            Sing("create_time", ad.create_time);
        }

        /// <summary>
        /// 查默认
        /// </summary>
        /// <param name="cus_no"></param>
        [NotNull]
        public void get_default(string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            tr_address ad = bll.GetDefault(cus_no);
            // With no default address, a placeholder goes out instead: ads_id 0, empty text,
            // is_default "0" and a fixed 1990-01-01 time. The reply has the same keys either way.
            if (ad == null)
            {
                ad = new tr_address
                {
                    ads_id = 0,
                    cus_no = "",
                    sname = "",
                    company = "",
                    mobile = "",
                    address = "",
                    is_default = "0",
                    create_time = Conv.ToDateTime("1990-01-01 00:00:00"),
                };
            }
            // Here ads_id and create_time are sent as strings, unlike get_one, which sends them as
            // their own types. create_time uses the current culture's default format.
            Sing("ads_id", ad.ads_id.ToString());
            Sing("cus_no", ad.cus_no);
            Sing("sname", ad.sname);
            Sing("company", ad.company);
            Sing("mobile", ad.mobile);
            Sing("address", ad.address);
            Sing("is_default", ad.is_default);
            Sing("create_time", ad.create_time.ToString());
        }

        /// <summary>
        /// 设置默认
        /// </summary>
        /// <param name="ads_id"></param>
        /// <param name="cus_no"></param>
        [NotNull]
        public void set_default(int ads_id, string cus_no)
        {
            if (cus_no != _Oper.oper_id) RenritroCant();
            bll.SetDefault(ads_id, cus_no);
        }
    }
}
