/*
 * Sort direction for an indexed column, with None meaning no explicit order.
 */
namespace SQLite
{
    public enum IndexColumnOrderDirection
    {
        None,
        Asc,
        Desc
    }
}
