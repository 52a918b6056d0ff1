/*
 * Typed model cache exposing a read-only reactive list and filtering events.
 */
using System;
using ReactiveUI;

namespace ElneTia.Client.Interfaces
{
    public interface IModelCache<out TModel> : IModelCache
    {
        IReadOnlyReactiveList<TModel> Data { get; }
        IObservable<object> Filtering { get; }
    }
}
