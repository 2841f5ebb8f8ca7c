/*
 * Appends text entries to daily files under a Log folder. ErrorLog formats an API failure with its
 * described type, route, parameters, user, SQL and exception, while WriteLog joins a title and
 * values one per line. Both pass the text to Write, which picks the folder and appends under a
 * lock. Every failure while logging is swallowed, so callers never get an exception from here and
 * a failed entry is simply lost.
 */
using Api.Helper.Exceptions;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Web;

namespace Api.Helper
{
    /// <summary>
    /// 日志：写在站点根目录的 Log 文件夹下，按天一个文件；写日志本身的错误一律忽略
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Serializes appends within this process so that entries from concurrent requests don't
        /// interleave in one file.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// 接口异常日志
        /// </summary>
        public static void ErrorLog(Exception ex, ExceptionType type, string route, string method, string parameter, string oper_id, string sql)
        {
            try
            {
                // Reads the DescriptionAttribute on the enum member so the log shows its
                // description; a member without one falls back to its name.
                var desc = (DescriptionAttribute)Attribute.GetCustomAttribute(
                    typeof(ExceptionType).GetField(type.ToString()), typeof(DescriptionAttribute));
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("类型：" + (desc?.Description ?? type.ToString()));
                sb.AppendLine("接口：" + route + "?t=" + method);
                sb.AppendLine("参数：" + parameter);
                sb.AppendLine("用户：" + oper_id);
                if (!string.IsNullOrWhiteSpace(sql)) sb.AppendLine("SQL：" + sql);
                // Appending the exception writes its ToString, which includes type, message, stack
                // trace and inner exceptions.
                sb.AppendLine("异常：" + ex);
                Write("error", sb.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 记录日志，内容可以是字符串或字符串数组
        /// </summary>
        public static void WriteLog(string title, params object[] contents)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(title);
                foreach (object content in contents ?? new object[0])
                {
                    // Strings are enumerable but are written whole; any other collection, such as
                    // a string array, gets one line per item, and a null content or item gives an
                    // empty line.
                    if (content is IEnumerable list && !(content is string))
                    {
                        foreach (object item in list) sb.AppendLine(item?.ToString());
                    }
                    else
                    {
                        sb.AppendLine(content?.ToString());
                    }
                }
                Write("log", sb.ToString());
            }
            catch (Exception)
            {
            }
        }

        private static void Write(string kind, string text)
        {
            string root = null;
            try
            {
                // If this throws or gives null, the process base directory is used instead.
                root = HttpRuntime.AppDomainAppPath;
            }
            catch (Exception)
            {
            }
            string dir = Path.Combine(root ?? AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                // Files are named by kind and day, as in error_yyyyMMdd.log, and each entry is
                // prefixed with its local time.
                File.AppendAllText(Path.Combine(dir, kind + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + text + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
