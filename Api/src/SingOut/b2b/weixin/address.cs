/*
 * Delivery-address endpoints for a signed-in customer, backed by AddressService. The customer
 * identity is SessionHelper.oper_id. Calls that take cus_no compare it with the session and call
 * RenritroCant when they differ, while change and delete pass the session id to the service
 * themselves. get_one loads the record first and checks its owner afterwards.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;

namespace Api.SingOut.b2b.weixin
{
    [MustLogin]
    public class address : BaseService
    {
        readonly BLL.b2b.AddressService bll;

        public address()
        {
            bll = new BLL.b2b.AddressService(GetDBContext());
        }

        [NotNull]
        public void add(string cus_no, string sname, string mobile, string address, string company)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            // The record's cus_no is the value just checked, so at this point it equals the
            // session id.
            var model = new tr_address { cus_no = cus_no, sname = sname, mobile = mobile, address = address, company = company };
            // Add reports the generated key through re, and that key is returned to the client as
            // ads_id.
            bll.Add(model, out int re);
            Sing("ads_id", re);
        }

        [NotNull]
        public void change( int ads_id, string sname, string mobile, string address,  string company)
        {
            // cus_no comes from the session rather than the request, so the service receives the
            // signed-in customer together with the address id.
            var model = new tr_address { ads_id = ads_id, cus_no = SessionHelper.oper_id, sname = sname, mobile = mobile, address = address,  company = company };
            bll.Change(model);
        }

        [NotNull]
        public void delete(int ads_id)
        {
            // The address id goes to the service together with the session's operator id.
            bll.Delete(ads_id, SessionHelper.oper_id);
        }

        [NotNull]
        public void get_all([NotNull] string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            Sing("datas", bll.GetAll(cus_no));
        }

        [NotNull]
        public void get_one(int ads_id)
        {
            var model = bll.SelectById(ads_id);
            // Owner check after loading: an address whose cus_no is not the session id raises a
            // RenritroException instead of being returned.
            if (model.cus_no != SessionHelper.oper_id) throw new RenritroException("地址不存在！");
            Sing("ads_id", model.ads_id);
            Sing("cus_no", model.cus_no);
            Sing("sname", model.sname);
            Sing("company", model.company);
            Sing("mobile", model.mobile);    
            Sing("address", model.address);
            Sing("is_default", model.is_default);
            Sing("create_time", model.create_time);
        }

        [NotNull]
        public void get_default( string cus_no)
        {
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            var model = bll.GetDefault(cus_no);

            // With no default address the response still carries every key: ads_id 0, empty
            // strings, is_default "0" and a fixed 1990-01-01 00:00:00 create_time.
            if (model == null)
            {
                model = new tr_address { ads_id = 0, cus_no = "", sname = "", company = "", mobile = "", address = "", is_default="0", create_time=Conv.ToDateTime("1990-01-01 00:00:00") };
            }

            // ads_id and create_time are sent as strings here, whereas get_one emits the raw
            // values.
            Sing("ads_id", model.ads_id.ToString());
            Sing("cus_no", model.cus_no);
            Sing("sname", model.sname);
            Sing("company", model.company);
            Sing("mobile", model.mobile);
            Sing("address", model.address);
            Sing("is_default", model.is_default);
            Sing("create_time", model.create_time.ToString());
        }

        [NotNull]
        public void set_default(int ads_id, string cus_no)
        {
            // Ownership is checked on cus_no before the default is switched; ads_id is passed on
            // as received.
            if (cus_no != SessionHelper.oper_id) RenritroCant();
            bll.SetDefault(ads_id, cus_no);
        }

    }
}
