/*
 * Exception carrying an error id string and a RestType. The message-only constructor sets "400"
 * and RestError; the type form derives ErrId from the enum's integer value; the explicit-id form
 * leaves RestType at its default.
 */
using System;
using Api.Helper.Attributes;

namespace Api.Helper.Exceptions
{
    /// <summary>
    /// 标准建议DOTNET异常
    /// </summary>
    public class RenritroException : Exception
    {
        public string ErrId { get; set; }
        public RestType RestType { get; set; }

        public RenritroException(string _errId, string _msg) : base(_msg)
        {
            ErrId = _errId;
        }

        public RenritroException()
        {
        }

        public RenritroException(string msg) : base(msg)
        {
            ErrId = "400";
            RestType = RestType.RestError;
        }

        public RenritroException(RestType type, string msg) : base(msg)
        {
            ErrId = ((int)type).ToString();
            RestType = type;
        }
    }
}
