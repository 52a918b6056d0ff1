/*
 * Builds equality comparers from a key selector and adds range helpers. DistinctBy and By wrap the
 * selector in DelegateComparer, which compares the selected keys with object.Equals and hashes the
 * selected key. IsBetween and Clamp work on ordered values with inclusive bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Extensions
{
    public static class Compare
    {
        public static IEnumerable<T> DistinctBy<T, TIdentity>(this IEnumerable<T> source, Func<T, TIdentity> identitySelector)
        {
            return source.Distinct(By(identitySelector));
        }

        public static IEqualityComparer<TSource> By<TSource, TIdentity>(Func<TSource, TIdentity> identitySelector)
        {
            return new DelegateComparer<TSource, TIdentity>(identitySelector);
        }

        private class DelegateComparer<T, TIdentity> : IEqualityComparer<T>
        {
            private readonly Func<T, TIdentity> identitySelector;

            public DelegateComparer(Func<T, TIdentity> identitySelector)
            {
                this.identitySelector = identitySelector;
            }

            /// <summary>
            /// The static object.Equals treats two null keys as equal and calls the key's own
            /// Equals otherwise.
            /// </summary>
            public bool Equals(T x, T y)
            {
                return Equals(identitySelector(x), identitySelector(y));
            }

            public int GetHashCode(T obj)
            {
                return identitySelector(obj).GetHashCode();
            }
        }
        
        /// <summary>
        /// Both bounds are inclusive. Comparer&lt;T&gt;.Default lets any T be passed without a
        /// compile-time IComparable constraint.
        /// </summary>
        public static bool IsBetween<T>(this T item, T start, T end)
        {
            return Comparer<T>.Default.Compare(item, start) >= 0
                   && Comparer<T>.Default.Compare(item, end) <= 0;
        }
        
        /// <summary>
        /// For example, 15.Clamp(0, 10) returns 10 and -3.Clamp(0, 10) returns 0. The min check
        /// runs first, so it wins when min is greater than max.
        /// </summary>
        public static T Clamp<T>(this T item, T min, T max)
            where T : IComparable<T>
        {
            if (item.CompareTo(min) < 0) return min;
            if (item.CompareTo(max) > 0) return max;
            return item;
        }
    }
}
