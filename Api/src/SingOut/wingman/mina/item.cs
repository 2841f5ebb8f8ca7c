/*
 * Serves goods data to a logged-in operator: categories, goods per category, goods detail,
 * searches over goods and customers, and the operator's supplier goods. _Oper.oper_id scopes the
 * category, goods and supplier lookups. The class also writes and reads voucher (certificate)
 * fields for goods through BLL.wingman.ItemService. Both write calls take sheet_no as JSON array
 * text and pass the parsed list on with the voucher values.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Api.SingOut.wingman.mina
{
    [MustLogin]
    public class item : BaseService
    {
        readonly BLL.wingman.ItemService bll;

        public item()
        {
            bll = new BLL.wingman.ItemService(GetDBContext());

        }

        /// <summary>
        /// 获取商品分类
        /// </summary>
        public void GetAllItemCls()
        {
            Sing("data", bll.GetAllItemCls(_Oper.oper_id));
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="item_clsno">商品分类</param>
        [NotNull]
        public void GetItem(string item_clsno)
        {
            Sing("data", bll.GetItem(item_clsno, _Oper.oper_id));
        }

        /// <summary>
        /// 获取商品详情
        /// </summary>
        /// <param name="item_no"></param>
        [NotNull]
        public void GetItemDetail(string item_no)
        {
            Sing("model", bll.GetItemDetail(item_no));
        }

        /// <summary>
        /// 更新商品凭证图片
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="voucher_url1"></param>
        /// <param name="voucher_url2"></param>
        /// <param name="ms_other"></param>
        public void AddItemVoucher([NotNull] string sheet_no, [NotNull] string item_no, string voucher_url1, string voucher_url2, string voucher_no, string ms_other)
        {
            // sheet_no must be JSON array text such as ["S1","S2"], which becomes a list of two
            // sheet numbers; text that is not valid JSON makes the deserializer throw.
            var sheet_nos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(sheet_no);

            var model = new UpdateItemCertificateMod
            {
                item_no = item_no,
                voucher_url1 = voucher_url1,
                voucher_url2 = voucher_url2,
                voucher_no = voucher_no,
                ms_other = ms_other
            };

            // A single model for the one item_no travels with the whole list of sheet numbers.
            bll.UpdateItemCertificate(model, sheet_nos);
        }

        public void AddItemVoucher2([NotNull] string sheet_no, [NotNull] string item_no, string voucher_url1, string voucher_url2, string voucher_no, string ms_other)
        {
            var sheet_nos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(sheet_no);

            // item_no is comma-separated here, so "A01,A02" gives two entries; nothing is trimmed,
            // so "A01, A02" keeps the leading space on the second entry.
            var itemnos = item_no.Split(',');

            // Each item gets its own model with identical voucher values, so two item numbers
            // yield two models that differ only in item_no.
            var list = itemnos.Select(x => new UpdateItemCertificateMod
            {
                item_no = x,
                voucher_url1 = voucher_url1,
                voucher_url2 = voucher_url2,
                voucher_no = voucher_no,
                ms_other = ms_other
            }).ToList();

            bll.UpdateItemCertificate2(list, sheet_nos);
        }

        /// <summary>
        /// 商品供应商获取凭证信息
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="supcust_no"></param>
        [NotNull]
        public void GetVoucher(string item_no, string supcust_no)
        {
            var model = bll.GetItemCertificate(item_no, supcust_no);
            // When no certificate is found nothing is sent, so none of these keys appear in the
            // response; when one is found, all four URLs, voucher_no and ms_other are sent.
            if (model != null)
            {
                Sing("voucher_url1", model.voucher_url1);
                Sing("voucher_url2", model.voucher_url2);
                Sing("voucher_url3", model.voucher_url3);
                Sing("voucher_url4", model.voucher_url4);
                Sing("voucher_no", model.voucher_no);
                Sing("ms_other", model.ms_other);
            }
        }

        /// <summary>
        /// 搜索商品
        /// </summary>
        /// <param name="key"></param>
        /// <param name="size"></param>
        [NotNull]
        public void GetItemList(string key, int size)
        {
            Sing("list", bll.GetItemList(key, size));
        }

        /// <summary>
        /// 搜索客户
        /// </summary>
        /// <param name="key"></param>
        /// <param name="size"></param>
        [NotNull]
        public void GetCustList(string key, int size)
        {
            Sing("list", bll.GetCustList(key, size));
        }

        public void GetSupItem()
        {
            Sing("list", bll.GetSupItem(_Oper.oper_id));
        }


    }
}
