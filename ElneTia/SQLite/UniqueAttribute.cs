/*
 * Indexed attribute whose Unique always reads true; assignments to it are discarded, so setting
 * Unique to false has no effect.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UniqueAttribute : IndexedAttribute
    {
        public override bool Unique
        {
            get { return true; }
            set { }
        }
    }
}
