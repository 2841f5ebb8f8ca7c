/*
 * Marks a property that DBContext.Insert leaves out of its insert statement.
 */
using System;

namespace Db
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
        public AutoIncrementAttribute()
        {
        }
    }
}
