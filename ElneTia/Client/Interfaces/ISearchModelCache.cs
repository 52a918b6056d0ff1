using ReactiveUI;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Model cache whose data can be filtered by a search term.
    /// </summary>
    /// <typeparam name="TModel">The model type.</typeparam>
    public interface ISearchModelCache<out TModel> : IModelCache<TModel>, IModelCache
    {
        /// <summary>
        /// Narrows FilteredData to the entries that match the search term.
        /// </summary>
        void Filter(string searchTerm);

        /// <summary>
        /// Derived list that follows the cache and the current filter.
        /// </summary>
        IReactiveDerivedList<TModel> FilteredData { get; }
    }
}
