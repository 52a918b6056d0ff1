/*
 * Property attribute recording an index name, a column position, uniqueness and a sort direction.
 * The three-argument constructor casts an int to IndexColumnOrderDirection, so an int with no
 * named member is kept as it is.
 */
using System;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public virtual bool Unique { get; set; }

        public IndexColumnOrderDirection OrderDirection { get; set; }

        public IndexedAttribute()
        {
        }

        public IndexedAttribute(string name, int order, int orderDirection)
        {
            Name = name;
            Order = order;
            OrderDirection = (IndexColumnOrderDirection) orderDirection;
        }
    }
}
