/*
 * Data-less marker attribute, allowed only on properties; its presence alone is the signal.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
        public AutoIncrementAttribute()
        {
        }
    }
}
