/*
 * Class-level attribute carrying a table name, set at construction and still publicly settable.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }

        public TableAttribute (string name)
        {
            Name = name;
        }
    }
}
