// Stand-in for ReactiveUI 7/8's collection interfaces (IReactiveCollection, IReadOnlyReactiveList,
// IReactiveDerivedList), removed in ReactiveUI 20; written from the callers, members they use only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ReactiveUI
{
    public interface IReactiveCollection<out T> : IEnumerable<T>
    {
        IObservable<NotifyCollectionChangedEventArgs> Changing { get; }

        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }

        IObservable<int> CountChanged { get; }

        /// <summary>Property changes of the items, while ChangeTrackingEnabled is set.</summary>
        IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get; }

        bool ChangeTrackingEnabled { get; set; }

        /// <summary>Announces a reset; derived lists rebuild themselves from their source.</summary>
        void Reset();
    }

    public interface IReactiveList<T> : IReactiveCollection<T>, IList<T>
    {
        void AddRange(IEnumerable<T> items);

        void RemoveAll(IEnumerable<T> items);
    }

    public interface IReadOnlyReactiveList<out T> : IReactiveCollection<T>, IReadOnlyList<T>
    {
    }

    public interface IReactiveDerivedList<out T> : IReadOnlyReactiveList<T>, IDisposable
    {
    }
}
