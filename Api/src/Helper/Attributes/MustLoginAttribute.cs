/*
 * Marker attribute without members for classes and methods; it only tags them.
 */
using System;
using System.Web;

namespace Api.Helper.Attributes
{
    /// <summary>
    /// 在方法或类使用该属性，表示该方法必须要登陆
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class MustLoginAttribute : Attribute
    {
        public MustLoginAttribute()
        {
        }
    }
}
