// Stand-in for ReactiveUI 7/8's collection interfaces (IReactiveCollection, IReadOnlyReactiveList,
// IReactiveDerivedList), removed in ReactiveUI 20; written from the callers, members they use only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ReactiveUI
{
    public interface IReactiveCollection<out T> : IEnumerable<T>
    {
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }
    }

    public interface IReadOnlyReactiveList<out T> : IReactiveCollection<T>, IReadOnlyList<T>
    {
    }

    public interface IReactiveDerivedList<out T> : IReadOnlyReactiveList<T>, IDisposable
    {
    }
}
