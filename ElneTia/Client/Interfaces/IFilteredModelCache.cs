using ReactiveUI;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Model cache that also exposes a filtered view of its data.
    /// </summary>
    public interface IFilteredModelCache<out TModel, out TFilterModel> : IModelCache<TModel>
    {
        /// <summary>
        /// The filtered model list.
        /// </summary>
        IReactiveDerivedList<TModel> FilteredData { get; }

        /// <summary>
        /// The model containing the filter parameters.
        /// </summary>
        TFilterModel FilterModel { get; }
    }
}
