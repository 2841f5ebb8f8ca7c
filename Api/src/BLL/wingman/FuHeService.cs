/*
 * Wraps a remote HTTP service: each public method posts JSON to the base address in
 * Appsetting.Fuhe with a "t" query value naming the operation. The reply goes through the same
 * steps each time: backslashes are stripped, the body is parsed, and its "datas" field is read.
 * Query methods turn "datas" into a DataTable, returning an empty table when the field is missing,
 * blank or "[]". Upload methods wrap their argument in a one-item list and treat anything other
 * than a "datas" of "1" as failure.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using Api.Model.wingman;
using Db.DbModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Api.BLL.wingman
{
    public class FuHeService
    {
        /// <summary>
        /// Fetches the whole list, then keeps only the first datarow rows and rewrites each
        /// out_date as yyyy-MM-dd.
        /// </summary>
        public DataTable GetBc_no(string datarow)
        {
            string url = Appsetting.Fuhe + "/api?t=Getbc_no";
            // Every backslash character in the raw reply is removed before parsing, including any
            // inside field values.
            string strjson = RenritroRequest.Post(url, "").Replace("\\", "");
            JObject json = JObject.Parse(strjson);
            // A missing "datas" field becomes "", so it takes the same empty-table path as an
            // empty array.
            string datas = (json["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable(); 
            // The rows are copied into the table's clone, so a datarow of "0" gives an empty table;
            // int.Parse throws on a non-numeric or empty datarow.
            DataTable all = JsonConvert.DeserializeObject<DataTable>(datas), dt = all.Clone();
            // Take stops at the row count, so a datarow of 50 on 12 rows yields all 12; a negative
            // datarow yields none.
            all.AsEnumerable().Take(int.Parse(datarow)).CopyToDataTable(dt, LoadOption.OverwriteChanges);
            foreach (DataRow item in dt.Rows)
            {
                item.BeginEdit();
                // Any value that ValueHelper.ToDateTime accepts is rewritten as a date-only
                // string, dropping the time part.
                item["out_date"] = ValueHelper.ToDateTime(item["out_date"]).ToString("yyyy-MM-dd");
                item.EndEdit();
                // Marks each edited row as Unchanged, so the returned table reports no pending
                // modifications.
                dt.AcceptChanges();
            }
            return dt;
        }
        /// <summary>
        /// Sends bc_no and cust_no as a JSON object and truncates the result to datarow rows, like
        /// GetBc_no but without the date rewrite.
        /// </summary>
        public DataTable GetCustList(string bc_no, string cust_no,string datarow)
        {
            string json = JsonConvert.SerializeObject(new { bc_no, cust_no });
            string url = Appsetting.Fuhe + "/api?t=GetCustList";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable(); 
            DataTable all = JsonConvert.DeserializeObject<DataTable>(datas), dt = all.Clone();
            all.AsEnumerable().Take(int.Parse(datarow)).CopyToDataTable(dt, LoadOption.OverwriteChanges);
            return dt;
        }
        /// <summary>
        /// Returns every row the service sends for the given bc_no and cust_no; no row limit is
        /// applied.
        /// </summary>
        public DataTable GetIteminCust(string bc_no, string cust_no)
        {
            string json = JsonConvert.SerializeObject(new { bc_no, cust_no });
            string url = Appsetting.Fuhe + "/api?t=GetIteminCust";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable();
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(datas);
            return dt;
        }
        /// <summary>
        /// Adds item_class to the request body; the reply is handled exactly as in GetIteminCust.
        /// </summary>
        public DataTable GetIteminClass(string bc_no, string item_class,string cust_no)
        {
            string json = JsonConvert.SerializeObject(new { bc_no, item_class, cust_no });
            string url = Appsetting.Fuhe + "/api?t=GetIteminClass";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable();
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(datas);
            return dt;
        }

        /// <summary>
        /// Same request shape and reply handling as GetIteminCust, sent as the GetCheckFlow
        /// operation.
        /// </summary>
        public DataTable GetCheckFlow(string bc_no,string cust_no)
        {
            string json = JsonConvert.SerializeObject(new { bc_no, cust_no });
            string url = Appsetting.Fuhe + "/api?t=GetCheckFlow";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable();
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(datas);
            return dt;
        }

        public void Uploadfuhedetails(ot_weighing_check_flow param)
        {
            List<ot_weighing_check_flow> List = new List<ot_weighing_check_flow>() { param };
            // The anonymous object serializes as {"List":[...]}, so the service always receives an
            // array holding the single record.
            string json = JsonConvert.SerializeObject(new { List });
            string url = Appsetting.Fuhe + "/api?t=Uploadfuhedetails";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            // Only the exact string "1" counts as success; the service's errMsg text becomes the
            // exception message.
            if (datas != "1")
                throw new RenritroException(RestType.RestCant, strJson["errMsg"].ToString());
        }

        /// <summary>
        /// Takes no parameters and posts an empty body; the full reply table is returned.
        /// </summary>
        public DataTable GetBasketType()
        {
            string url = Appsetting.Fuhe + "/api?t=GetBasketType";
            string strjson = RenritroRequest.Post(url, "").Replace("\\", "");
            JObject json = JObject.Parse(strjson);
            string datas = (json["datas"] ?? "").ToString();
            if (string.IsNullOrWhiteSpace(datas) || datas == "[]")
                return new DataTable();
            DataTable dt = JsonConvert.DeserializeObject<DataTable>(datas);
            return dt;
        }

        /// <summary>
        /// Sends the Basket the same way as Uploadfuhedetails, under the operation name
        /// UploaDbasketdetails.
        /// </summary>
        public void UploaDbasketdetails(Basket param)
        {
            List<Basket> List = new List<Basket>() { param };
            string json = JsonConvert.SerializeObject(new { List });
            string url = Appsetting.Fuhe + "/api?t=UploaDbasketdetails";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (datas != "1")
                throw new RenritroException(RestType.RestCant, strJson["errMsg"].ToString());
        }
         /// <summary>
         /// Identical to UploaDbasketdetails except that the operation name is UploadBasketdetails.
         /// </summary>
         public void UploadBasketdetails(Basket param)
        {
            List<Basket> List = new List<Basket>() { param };
            string json = JsonConvert.SerializeObject(new { List });
            string url = Appsetting.Fuhe + "/api?t=UploadBasketdetails";
            string strjson = RenritroRequest.Post(url, json).Replace("\\", "");
            JObject strJson = JObject.Parse(strjson);
            string datas = (strJson["datas"] ?? "").ToString();
            if (datas != "1")
                throw new RenritroException(RestType.RestCant, strJson["errMsg"].ToString());
        }
    }
}
