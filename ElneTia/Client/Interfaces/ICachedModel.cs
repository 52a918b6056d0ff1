/*
 * The non-generic part exposes filtering events, and the generic part adds the typed model cache.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    public interface ICachedModel
    {
        IObservable<object> Filtering { get; }
    }

    public interface ICachedModel<TModel> : ICachedModel
    {
        IModelCache<TModel> ModelCache { get; }
    }
}
