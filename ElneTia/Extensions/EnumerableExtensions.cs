/*
 * LINQ-style helpers for sequences: delegate-based Distinct, exclusion, paging, neighbour lookup
 * by key, shuffling, TimeSpan summing and skipping the last n items. Most helpers are deferred and
 * run only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Utilities;

namespace ElneTia.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Func<T, T, bool> equals)
        {
            return source.Distinct(new DelegateEqualityComparer<T>(equals));
        }

        public static IEnumerable<T> Distinct<T, S>(this IEnumerable<T> source, Func<T, S> selector)
        {
            return source.Distinct(new DelegateEqualityComparer<T>((i, j) => Equals(selector(i), selector(j))));
        }

        /// <summary>
        /// With the default argument, the helper drops default values, for example null references.
        /// </summary>
        public static IEnumerable<T> Exclude<T>(this IEnumerable<T> source, T item = default)
        {
            return source.Where(x => !Equals(x, item));
        }

        /// <summary>
        /// Each page re-enumerates the source with Skip and Take, so the source must yield the same
        /// items on every pass. A page count of 0 or less yields nothing.
        /// </summary>
        public static IEnumerable<IList<T>> Paginate<T>(this IEnumerable<T> source, int size)
        {
            int page = 0;
            while (true)
            {
                var list = source.Skip(size * page++).Take(size).ToList();
                if (!list.Any()) break;
                yield return list;
            }
        }

        public static T Postceeding<T, TKey>(this IEnumerable<T> source, T item, Func<T, TKey> func) where TKey : IComparable<TKey>
        {
            var key = func(item);
            return source.Where(x => func(x).CompareTo(key) > 0).OrderBy(x => func(x)).FirstOrDefault();
        }

        /// <summary>
        /// Sorting ascending and taking the last item gives the greatest key below item's key, or
        /// default when none exists.
        /// </summary>
        public static T Preceeding<T, TKey>(this IEnumerable<T> source, T item, Func<T, TKey> func) where TKey : IComparable<TKey>
        {
            var key = func(item);
            return source.Where(x => func(x).CompareTo(key) < 0).OrderBy(x => func(x)).LastOrDefault();
        }

        /// <summary>
        /// OrderBy computes one new Guid key per element, which produces a random order.
        /// </summary>
        public static IOrderedEnumerable<T> Random<T>(this IEnumerable<T> source)
        {
            return source.OrderBy(x => Guid.NewGuid());
        }

        public static bool HasItem<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static TimeSpan Sum<T>(this IEnumerable<T> source, Func<T, TimeSpan> selector)
        {
            return TimeSpan.FromTicks(source.Sum(x => selector(x).Ticks));
        }

        /// <summary>
        /// The queue holds n items of look-ahead and releases an item only once n later ones are
        /// buffered. For 1,2,3,4 with n = 2 it yields 1 and 2.
        /// </summary>
        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source, int n)
        {
            using(IEnumerator<T> it = source.GetEnumerator()) {
                var cache = new Queue<T>(n + 1);
                while (it.MoveNext()) {
                    cache.Enqueue(it.Current);
                    if (cache.Count > n) {
                        yield return cache.Dequeue();
                    }
                }
            }
        }
    }
}
