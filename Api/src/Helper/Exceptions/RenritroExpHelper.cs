/*
 * Forwards exceptions to LogHelper.ErrorLog together with request context (route, method,
 * parameters, operator id) that callers set on the public fields beforehand. Each method tags the
 * log with its category: expected, database, or unexpected error. Only Wrong records a RestType on
 * the helper, and only the database and unexpected forms pass SQL text.
 */
using System;
using Api.Helper.Attributes;
using Newtonsoft.Json;

namespace Api.Helper.Exceptions
{
    /// <summary>
    /// 异常处理
    /// 1）自定义异常：针对标准建议之外的方法异常
    /// 2）逻辑异常：针对标准建议方法的逻辑异常
    /// 3）数据库异常：针对数据库执行过程中的异常
    /// </summary>
    public class RenritroExpHelper
    {
        public string _Route;
        public string _Method;
        public string _Parameter;
        public string _Oper_id;
        public RestType _RestType;

        /// <summary>
        /// 标准异常：是系统定义的代码容许执行的过程中，出了错
        /// </summary>
        public void Wrong(Exception ex, RestType type = RestType.RestError)
        {
            _RestType = type;
            // The SQL argument is null because this path is not tied to a statement.
            LogHelper.ErrorLog(ex, ExceptionType.expect_error, _Route, _Method, _Parameter, _Oper_id, null);
        }

        public void Db_Wrong(Exception ex, string sql)
        {
            LogHelper.ErrorLog(ex, ExceptionType.Db_error, _Route, _Method, _Parameter, _Oper_id, sql);
        }

        /// <summary>
        /// 异常异常:非系统定义的代码容许执行的过程中，出了错
        /// </summary>
        public void UnOrdinary_Wrong(Exception ex, string sql)
        {
            LogHelper.ErrorLog(ex, ExceptionType.unexpect_error, _Route, _Method, _Parameter, _Oper_id, sql);
        }
    }
}
