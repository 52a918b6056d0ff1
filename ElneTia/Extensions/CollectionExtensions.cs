/*
 * Extension helpers for collections: adding and removing single items or ranges, membership
 * checks, sequential and parallel iteration, and an interleaving reorder. The Inline variants
 * return the item or items they touched so calls can be chained. AddRangeInline and
 * RemoveRangeInline are lazy iterators, so they change the source only while their result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElneTia.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Contains is called before every add, so the cost depends on the collection type, and an
        /// item already present is silently ignored.
        /// </summary>
        public static void AddDistinct<T>(this ICollection<T> source, T item)
        {
            if (!source.Contains(item)) source.Add(item);
        }
        public static T AddInline<T>(this ICollection<T> source, T item)
        {
            source.Add(item);
            return item;
        }
        public static void AddRange<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (T item in items) source.Add(item);
        }
        /// <summary>
        /// Nothing is added until the result is enumerated, and each further enumeration adds the
        /// items again.
        /// </summary>
        public static IEnumerable<T> AddRangeInline<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                source.Add(item);
                yield return item;
            }
        }
        /// <summary>
        /// Returns true for an empty items sequence, because All is vacuously true.
        /// </summary>
        public static bool ContainsAll<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            return items.All(source.Contains);
        }
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
                action(item);
        }
        /// <summary>
        /// Each item is handed to Dispatch.Async, and the caller blocks in Task.WaitAll until every
        /// resulting task has finished.
        /// </summary>
        public static void ForEachParallel<T>(this ICollection<T> source, Action<T> action)
        {
            Task.WaitAll(source.Select(t => Dispatch.Async(() => action(t))).ToArray());
        }
        public static void ForEachParallel<T>(this ICollection<T> source, Action<T> action, int maxThreads)
        {
            var taskPool = new TaskPool<T>(action, source, maxThreads);
            taskPool.ExecuteAll();
        }
        /// <summary>
        /// Reorders the list column-wise into n groups of step consecutive items. For 7 items and n
        /// = 3, step is 3 and the output is indices 0,3,6,1,4,2,5. When count &lt;= n, step equals
        /// n and every item comes out in its original order.
        /// </summary>
        public static IEnumerable<T> NWise<T>(this IList<T> source, int n)
        {
            var count = source.Count;
            var step = count <= n ? n : (int)Math.Ceiling(count / (decimal)n);
            for (var i = 0; i < step; i++)
            {
                for (var j = 0; j < n; j++)
                {
                    var x = i + j * step;
                    if (x < count) yield return source[x];
                }
            }
        }
        public static T RemoveInline<T>(this ICollection<T> source, T item)
        {
            source.Remove(item);
            return item;
        }
        /// <summary>
        /// The items are copied with ToList first, so passing the source itself as items does not
        /// modify it while it is being enumerated.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
                source.Remove(item);
        }
        /// <summary>
        /// Lazy like AddRangeInline: removals happen only as the result is enumerated.
        /// </summary>
        public static IEnumerable<T> RemoveRangeInline<T>(this ICollection<T> source, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                source.Remove(item);
                yield return item;
            }
        }
        /// <summary>
        /// Returns null rather than throwing when the list is empty; the class constraint allows
        /// null to be returned.
        /// </summary>
        public static T TryRemoveFirst<T>(this IList<T> source) where T : class
        {
            if (!source.Any()) return null;
            var item = source[0];
            source.RemoveAt(0);
            return item;
        }
    }
}
