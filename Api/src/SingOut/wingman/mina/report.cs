/*
 * Builds dashboard reports for a logged-in operator: sales, best-selling goods, customer ranking,
 * supplier debt, contacts without business, stock, and several profit-and-loss views. Each method
 * hands its filters straight to one BLL.wingman.ReportService and sends the returned table under
 * list. The summary methods also receive totals through out parameters and send them as text
 * formatted with "0.##". No filter is validated or converted here beyond binding and the NotNull
 * attributes.
 */
using Api.Helper.Attributes;
using System;

namespace Api.SingOut.wingman.mina
{
    [MustLogin]
    public class report : BaseService
    {
        readonly BLL.wingman.ReportService bll;

        public report()
        {
            bll = new BLL.wingman.ReportService(GetDBContext());
        }

        /// <summary>
        /// 店铺销售汇总
        /// </summary>
        /// <param name="date_time"></param>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetSaleSummary(string date_time, string datarow)
        {
            var dt = bll.GetSaleSummary(date_time, datarow, out decimal cost);
            Sing("list", dt);
            // "0.##" keeps at most two decimals and drops trailing zeros: 1234.50 becomes
            // "1234.5", 10.00 becomes "10" and 3.456 becomes "3.46".
            Sing("cost", cost.ToString("0.##"));
        }

        /// <summary>
        /// 工作台报表 销售最好的商品信息（销售数量和金额）
        /// </summary>
        public void GetBestItemInfo([NotNull] string date_time, [NotNull] string datarow, string key)
        {
            // The total quantity and total amount come back as out values; the quantity is sent
            // under the key s_qty.
            var dt = bll.GetBestItemInfo(date_time, datarow, key, out var s_qnty, out var s_price);
            Sing("s_qty", s_qnty.ToString("0.##"));
            Sing("s_price", s_price.ToString("0.##"));
            Sing("list", dt);
        }

        /// <summary>
        /// 工作台报表 客户消费排名
        /// </summary>
        /// <param name="date_time"></param>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetCusSummary(string date_time, string datarow)
        {
            // The cost and should totals both come back through out parameters and are sent before
            // the list.
            var dt = bll.GetCusSummary(date_time, datarow, out decimal costs, out decimal shoulds);
            Sing("cost", costs.ToString("0.##"));
            Sing("should", shoulds.ToString("0.##"));
            Sing("list",dt);
        }

        /// <summary>
        /// 报表 供应商欠账汇总
        /// </summary>
        /// <param name="date_time"></param>
        /// <param name="datarow"></param>
        public void GetSupSummary([NotNull] string date_time, [NotNull] string datarow,string key)
        {
            // Same output shape as GetCusSummary, with key passed as an extra filter.
            var dt = bll.GetSupSummary(date_time, datarow,key, out decimal costs, out decimal shoulds);
            Sing("cost", costs.ToString("0.##"));
            Sing("should", shoulds.ToString("0.##"));
            Sing("list", dt);
        }

        /// <summary>
        /// 报表 无业务往来
        /// </summary>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetNoBusinessConcat(string datarow)
        {
            // Only datarow is passed; this report takes no dates.
            var dt = bll.GetNoBusinessConcat(datarow);
            Sing("list", dt);
        }

        /// <summary>
        /// 库存详情动态查询
        /// </summary>
        /// <param name="item_clsno"></param>
        public void GetStockList(string item_clsno, [NotNull] string datarow, string key)
        {
            // Only datarow carries NotNull here; item_clsno and key are passed on as received.
            var dt = bll.GetStockList(item_clsno, datarow, key);
            Sing("list", dt);
        }

        /// <summary>
        /// 库存详情商品类别
        /// </summary>
        [NotNull]
        public void GetItemCls()
        {
            // Categories are fetched with no filter and no operator scoping.
            var dt = bll.GetItemCls();
            Sing("list",dt);
        }

        /// <summary>
        /// 损益统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetMachLoss(DateTime begin, DateTime end, int datarow)
        {
            // datarow is an int in this report, while the other reports take it as a string.
            var dt = bll.GetMachLoss(begin, end, datarow);
            Sing("list", dt);
        }

        /// <summary>
        /// 进货损益表
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="supcust_no"></param>
        /// <param name="key"></param>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetInOrderLoss(DateTime begin, DateTime end, string supcust_no, string key, string datarow)
        {
            // supcust_no and key are passed with the date range and datarow as they arrive.
            var dt = bll.GetInOrderLoss(begin, end, supcust_no, key, datarow);
            Sing("list", dt);
        }

        /// <summary>
        /// 销售单检索
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <param name="key"></param>
        /// <param name="datarow"></param>
        public void GetSaleSheet([NotNull] DateTime start_time, [NotNull] DateTime end_time, string key, [NotNull] string datarow)
        {
            // NotNull marks the two DateTime parameters and datarow, but not key.
            var dt = bll.GetSaleSheet(start_time, end_time, key, datarow);
            Sing("list", dt);
        }

        /// <summary>
        /// 订货损益表
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="datarow"></param>
        [NotNull]
        public void GetOrderLoss(DateTime begin, DateTime end, string datarow)
        {
            var dt = bll.GetOrderLoss(begin, end, datarow);
            Sing("list", dt);
        }


    }
}
