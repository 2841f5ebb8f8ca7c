/*
 * Marker attribute without members for methods and parameters.
 */
using System;

namespace Api.Helper.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public class NotNullAttribute : Attribute
    {
        public NotNullAttribute()
        {
        }
    }
}
