using System;
using System.Linq.Expressions;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Creates ordering items for a sort expression.
    /// </summary>
    /// <typeparam name="T">The ordered entity type.</typeparam>
    /// <typeparam name="TItem">The ordering item type.</typeparam>
    public interface IOrderingFactory<T, TItem> where TItem : IOrderingItem<T>
    {
        /// <summary>
        /// Builds one ordering item that sorts by the selected key, smallest value first.
        /// </summary>
        TItem Ascending<TKey>(Expression<Func<T, TKey>> expression);
        /// <summary>
        /// Builds one ordering item that sorts by the selected key, largest value first.
        /// </summary>
        TItem Descending<TKey>(Expression<Func<T, TKey>> expression);
    }
}
