namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Describes how a query result is ordered.
    /// </summary>
    /// <typeparam name="T">The ordered entity type.</typeparam>
    public interface IOrderingInfo<T>
    {
        /// <summary>
        /// Hands the ordering to the factory so the caller picks the item type without knowing the
        /// key type.
        /// </summary>
        TItem CreateItem<TItem>(IOrderingFactory<T, TItem> factory) where TItem : IOrderingItem<T>;
    }
}
