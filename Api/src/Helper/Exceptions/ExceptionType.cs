/*
 * Error categories; each member's Description attribute holds its display text, readable through
 * reflection.
 */
using System.ComponentModel;

namespace Api.Helper.Exceptions
{
    public enum ExceptionType
    {
        [Description("意料之外的错误")]
        unexpect_error = 0,
        [Description("意料之内的错误")]
        expect_error = 1,
        [Description("数据库错误")]
        Db_error = 2
    }
}
