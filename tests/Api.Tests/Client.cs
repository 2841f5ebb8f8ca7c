using Db;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Api.Tests
{
    /// <summary>
    /// Calls the running host as the clients do: mina/wingman with a token header, weixin with the
    /// session cookie, PrivoTro h5 with a ctoken header. Routes "b2b/mina/oper" go to api.ashx,
    /// "h5/cg_ass" to privotro.ashx.
    /// </summary>
    public class Client
    {
        public static readonly string Base = Environment.GetEnvironmentVariable("API_BASE") ?? "http://127.0.0.1:8080";
        public static readonly string Outside = Environment.GetEnvironmentVariable("OUTSIDE_BASE") ?? "http://127.0.0.1:8091";
        public static readonly string Conn = Environment.GetEnvironmentVariable("DB_CONN") ?? "Data Source=127.0.0.1,14330;Initial Catalog=erp;User ID=sa;Password=sa";

        readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(60) };
        public string Token, CToken;

        public static string Url(string route, string t)
            => Base + (route.StartsWith("h5/") ? "/privotro.ashx/" : "/api.ashx/") + route + "?t=" + t;

        /// <summary>GET with the arguments as the query</summary>
        public JObject Get(string route, string t, object args = null)
        {
            var sb = new StringBuilder(Url(route, t));
            if (args != null)
                foreach (var p in JObject.FromObject(args).Properties())
                    sb.Append("&" + p.Name + "=" + Uri.EscapeDataString(p.Value.ToString()));
            return Send(new HttpRequestMessage(HttpMethod.Get, sb.ToString()));
        }

        /// <summary>POST with the arguments as a JSON body</summary>
        public JObject Post(string route, string t, object args)
            => Send(new HttpRequestMessage(HttpMethod.Post, Url(route, t)) { Content = new StringContent(JsonConvert.SerializeObject(args), Encoding.UTF8, "application/json") });

        public JObject Send(HttpRequestMessage req)
        {
            if (Token != null) req.Headers.Add("token", Token);
            if (CToken != null) req.Headers.Add("ctoken", CToken);
            string text = http.SendAsync(req).Result.Content.ReadAsStringAsync().Result;
            try { return JObject.Parse(text); }
            catch (JsonException) { throw new Exception("not JSON: " + text); }
        }

        /// <summary>a call of a stand-in in stubs/Outside (SMS read-back, the WeChat user who scans...)</summary>
        public static JToken OutsideGet(string path)
            => JToken.Parse(new HttpClient().GetStringAsync(Outside + path).Result);

        /// <summary>reads the database the host runs on, to see what a job wrote</summary>
        public static DataTable Sql(string sql) => new DBContext(Conn).ExecuteToTable(sql);
    }
}
