/*
 * Combines changes to a reactive collection and to the collections its items expose into one
 * stream of Unit signals.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace ElneTia.Client.Extensions
{
    public static class ReactiveCollectionExtensions
    {
        /// <summary>
        /// Emits at start and whenever the parent or any child collection changes.
        /// </summary>
        public static IObservable<Unit> WhenChildCollectionsChanged<T, TNew>(this IReactiveCollection<T> source,
            Func<T, IReactiveCollection<TNew>> selector)
        {
            // Each parent change, and the start, rebuilds a merge of the current children's
            // Changed streams; Switch drops the previous merge, so children that were removed stop
            // signalling.
            return source.Changed
                .Select(_ => Unit.Default)
                .StartWith(Unit.Default)
                .Select(_ => source.Select(x => selector(x).Changed).Merge())
                .Switch()
                .Select(_ => Unit.Default)
                .Merge(source.Changed.Select(_ => Unit.Default))
                .StartWith(Unit.Default);
        }
    }
}
