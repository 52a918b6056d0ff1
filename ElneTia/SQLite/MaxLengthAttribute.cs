/*
 * Property attribute holding one length value from the constructor, stored as given with no range
 * check.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public int Value { get; private set; }

        public MaxLengthAttribute(int length)
        {
            Value = length;
        }
    }
}
