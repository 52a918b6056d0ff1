using System;

namespace SQLite
{
    /// <summary>
    /// If this attribute is present, the enum will be stored as text instead of as integers. This
    /// makes it more durable as enum values can change without affecting serialized values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class StoreAsTextAttribute : Attribute
    {
        /// <summary>
        /// AttributeUsage allows this only on enum types. It carries no settings.
        /// </summary>
        public StoreAsTextAttribute()
        {
        }
    }
}
