/*
 * Base HTTP handler for the API. Each request picks a public method of the concrete subclass by
 * the "t" query value and binds its parameters from the query string (GET) or a JSON body (POST).
 * It then runs the method and writes a single JSON object. Subclass methods add fields with Sing
 * or OutputModel and report failure by throwing RenritroException through the Renritro* helpers.
 * ProcessRequest catches every exception and turns it into errId and errMsg. GetMethod checks
 * login for methods or classes marked MustLogin and fills _Oper, while _Db lets error logs include
 * the last SQL text.
 */
using Api.BLL;
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Api.Model;
using PrivoTro.Model.h5;
using Db;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Api
{
    public class BaseService : IHttpHandler, IRequiresSessionState
    {
        protected HttpContext _Context;
        /// <summary>
        /// Caller identity, set only in GetMethod for MustLogin endpoints from the token or ctoken
        /// header; it stays null otherwise.
        /// </summary>
        protected LoginUser_Info _Oper;
        /// <summary>
        /// Message sent with a successful response; RenritroOK(string) replaces it before
        /// ProcessRequest writes it.
        /// </summary>
        string Success = "成功";
        /// <summary>
        /// Collects the response fields; anything appended during the request, even before an
        /// exception, ends up in the final JSON next to errId and errMsg.
        /// </summary>
        WriteContext _Song;
        /// <summary>
        /// Set by GetDBContext so the catch blocks can log its commandText; it is null when a
        /// subclass never calls GetDBContext.
        /// </summary>
        protected DBContext _Db;
        RenritroExpHelper _Exp;


        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET build a fresh instance for every request, which the
                // per-request fields above require.
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                _Context = context;
                _Context.Response.ContentType = "text/json";
                _Context.Response.ContentEncoding = Encoding.UTF8;
                _Song = new WriteContext();
                _Exp = new RenritroExpHelper();
                // PathInfo "/wingman/mina/cg_ass" gives the segments wingman, mina, cg_ass; empty
                // pieces from leading or doubled slashes are dropped.
                var path = context.Request.PathInfo.Split('/').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                // This string is only handed to _Exp for logging and plays no part in dispatch;
                // GetType() is the concrete subclass, so its namespace is the prefix.
                string Route = GetType().Namespace + ".SingOut." + string.Join(".", path);
                _Exp._Route = Route;
                string methodName = context.Request.QueryString["t"];
                _Exp._Method = methodName;
                if (string.IsNullOrWhiteSpace(methodName)) throw new RenritroException(RestType.RestNoFound, "接口不存在");
                // Type.GetMethod(string) finds public members only, case-sensitively, including
                // inherited ones; an overloaded name throws AmbiguousMatchException, which lands
                // in the general catch as a system error.
                MethodInfo Method = GetType().GetMethod(methodName);
                if (Method == null) throw new RenritroException(RestType.RestNoFound, "接口不存在");
                ParameterInfo[] Pars = Method.GetParameters();
                // Parameterless methods skip reading the request entirely.
                if (Pars.Length != 0)
                {
                    string reqMethod = context.Request.RequestType.ToLower();

                    // The log gets the masked copy while the method receives the raw values; a
                    // POST body is parsed before the login check, so malformed JSON fails first.
                    if (reqMethod == "get")
                    {
                        Dictionary<string, object> pairs = GetParam(context.Request.QueryString);
                        _Exp._Parameter = JsonConvert.SerializeObject(MaskSecrets(pairs));
                        GetMethod(Method, pairs);
                    }
                    else if (reqMethod == "post")
                    {
                        Dictionary<string, object> pairs = GetParam(context.Request.InputStream);
                        _Exp._Parameter = JsonConvert.SerializeObject(MaskSecrets(pairs));
                        GetMethod(Method, pairs);
                    }
                }
                else
                {
                    GetMethod(Method);
                }
                // Reached only when the method returned without throwing; writes the RestOK code
                // with the Success message.
                RenritroOK();
            }
            catch (RenritroException ex)
            {
                // Business errors keep their own RestType in the response while being logged as
                // RestError.
                _Exp.Wrong(ex, RestType.RestError);
                // An inner exception's message is preferred over the outer one.
                RenritroEnding(ex.RestType, ex.InnerException?.Message ?? ex.Message);
            }
            catch (DbException ex)
            {
                // Database failures log the last SQL text from _Db, and the client only sees
                // RestSysError.
                _Exp.Db_Wrong(ex, _Db?.commandText);
                RenritroEnding(RestType.RestSysError, ex.InnerException?.Message ?? ex.Message);
            }
            catch (Exception ex)
            {
                _Exp.UnOrdinary_Wrong(ex, _Db?.commandText);
                RenritroEnding(RestType.RestSysError, ex.InnerException?.Message ?? ex.Message);
            }
        }
        /// <summary>
        /// 响应特性
        /// </summary> 
        protected void Sing(string key, object value)
        {
            _Song.Append(key, value);
        }

        /// <summary>
        /// A null model throws, so the client gets an error rather than an empty object. Each
        /// public property not named in pass is written as a string, and null values become empty
        /// strings.
        /// </summary>
        public void OutputModel<T>(T model, params string[] pass)
        {
            if (model == null)
            {
                throw new RenritroException("数据不存在");
            }
            var pros = model.GetType().GetProperties();
            foreach (var p in pros)
            {
                if (pass.Any(x => x == p.Name)) continue;
                Sing(p.Name, (p.GetValue(model) ?? "").ToString());
            }
        }

        #region 抛出异常

        /// <summary>
        /// 正常
        /// </summary>
        protected void RenritroOK() => RenritroEnding(RestType.RestOK, Success);

        /// <summary>
        /// 正常
        /// </summary>
        protected void RenritroOK(string Msg)
        {
            // Only changes the message; the response is still written once by ProcessRequest after
            // the method returns.
            Success = Msg;
        }

        /// <summary>
        /// 没有权限
        /// </summary>
        protected void RenritroCant(string Msg = "没有权限")
        {
            // Like the helpers below, this always throws, so code after the call in a service
            // method never runs.
            throw new RenritroException(RestType.RestCant, Msg);
        }
        /// <summary>
        /// 一般错误
        /// </summary>
        protected void RenritroError(string Msg = "失败")
        {
            throw new RenritroException(RestType.RestError, Msg);
        }

        /// <summary>
        /// 接口不存在
        /// </summary>
        protected void RenritroNoFound(string Msg = "接口不存在")
        {
            throw new RenritroException(RestType.RestNoFound, Msg);
        }

        /// <summary>
        /// 校验失败
        /// </summary>
        protected void RenritroUnauthorized(string Msg = "登录已失效")
        {
            throw new RenritroException(RestType.RestUnauthorized, Msg);
        }

        /// <summary>
        /// 系统错误
        /// </summary>
        protected void RenritroSysError(string Msg = "系统错误，请重试")
        {
            throw new RenritroException(RestType.RestSysError, Msg);
        }

        /// <summary>
        /// 结束
        /// </summary>
        void RenritroEnding(RestType type, string Msg)
        {
            // Status fields are appended after any data fields, so both travel in one JSON object;
            // this runs once per request, either after success or from a catch.
            _Song.Append("errId", Check.RestValue(type));
            _Song.Append("errMsg", ValueHelper.CleatUnOrdinaryChar(Msg));
            Go();
        }

        protected void Go()
        {
            // Encoded as UTF-8 to match the ContentEncoding set in ProcessRequest.
            byte[] buffer = Encoding.UTF8.GetBytes(_Song.ToJson());
            Stream ostrm = _Context.Response.OutputStream;
            ostrm.Write(buffer, 0, buffer.Length);
        }

        #endregion

        #region 其他
        /// <summary>
        /// 初始化数据库连接
        /// </summary>
        public DBContext GetDBContext()
        {
            // Each call builds a new context from Appsetting.Conn and replaces _Db; subclasses
            // call it from their constructor, so it runs before ProcessRequest.
            var dbContext = new DBContext(Appsetting.Conn);
            _Db = dbContext;
            return dbContext;
        }
        /// <summary>
        /// Post请求
        /// </summary>
        public Dictionary<string, object> GetParam(Stream istrm)
        {
            // The buffer is sized from the stream length and decoded as UTF-8 before parsing; a
            // body of literal null yields a null dictionary, which MaskSecrets passes through.
            byte[] buffer = new byte[istrm.Length];
            istrm.Read(buffer, 0, buffer.Length);
            string data = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            try
            {
                var pairs = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
                return pairs;
            }
            catch (Exception)
            {
                // Any parse failure, such as malformed text or a top-level JSON array, is reported
                // as a RenritroException.
                throw new RenritroException("Json格式有误");
            }
        }

        /// <summary>
        /// Get请求
        /// </summary>
        public Dictionary<string, object> GetParam(System.Collections.Specialized.NameValueCollection collection)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            string[] keys = collection.AllKeys;
            // A key repeated in the query, as a=1&a=2, arrives once as the comma-joined string
            // "1,2".
            foreach (string key in keys)
            {
                //剔除t=login
                if (key != "t") dic.Add(key, collection[key]);
            }
            return dic;
        }

        /// <summary>
        /// 隐藏密码类参数
        /// </summary>
        Dictionary<string, object> MaskSecrets(Dictionary<string, object> pairs)
        {
            // Feeds only the logged copy. Keys containing "pwd" or "pass" are matched
            // case-insensitively by substring, so oldpass and newpass become "***" while other
            // values are kept.
            if (pairs == null) return null;
            var masked = new Dictionary<string, object>();
            foreach (var pair in pairs)
            {
                string name = pair.Key.ToLower();
                masked.Add(pair.Key, name.Contains("pwd") || name.Contains("pass") ? "***" : pair.Value);
            }
            return masked;
        }

        public void GetMethod(MethodInfo method, Dictionary<string, object> pairs = null)
        {
            // The check applies if either the method or its class, with the attribute looked up
            // through base classes, carries MustLogin.
            if (method.GetCustomAttributes(typeof(MustLoginAttribute), true).Any() || GetType().GetCustomAttributes(typeof(MustLoginAttribute), true).Any())
            {
                // Credentials are tried in order: token header, then ctoken header, then a session
                // oper_id. The session path passes the check without assigning _Oper.
                string token = HttpContext.Current.Request.Headers["token"] ?? "";
                if (string.IsNullOrWhiteSpace(token))
                {
                    string ctoken = HttpContext.Current.Request.Headers["ctoken"] ?? "";
                    if (!string.IsNullOrWhiteSpace(ctoken)) {
                        // Only oper_id and supcust_no are copied from the ctoken payload.
                        PrivoTro.Model.h5.Token_Info model = TokenHelper.Sup_Coordinate_VerToken(ctoken);
                        _Oper = new LoginUser_Info()
                        {
                            oper_id = model.oper_id,
                            supcust_no = model.supcust_no
                        };
                    }else if (string.IsNullOrWhiteSpace(SessionHelper.oper_id))
                    {
                        throw new RenritroException(RestType.RestUnauthorized, "登录已失效");
                    }
                }
                else
                {
                    _Oper = TokenHelper.VerToken(token);
                }

            }
            // Builds the argument array from the pairs; the last argument is true when the method
            // itself carries NotNullAttribute.
            object[] args = Check.CheckParameters(method.GetParameters(), pairs, method.GetCustomAttribute(typeof(NotNullAttribute)) != null);
            try
            {
                method.Invoke(this, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception with its stack trace, so the
                // RenritroException and DbException catches in ProcessRequest see the real type
                // rather than the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
        #endregion
    }
}
