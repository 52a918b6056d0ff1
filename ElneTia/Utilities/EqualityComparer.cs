/*
 * Wraps caller-supplied delegates so they can act as an ordering comparer and as an equality
 * comparer. DelegateComparer stores one comparison delegate, and its Create overloads build that
 * delegate from one to four key selectors, comparing the keys in order. DelegateEqualityComparer
 * stores a boolean equality delegate instead. Both classes return a constant hash code, so
 * equality is decided by the delegate alone.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Utilities
{
    public class DelegateComparer<T> : Comparer<T>, IEqualityComparer<T>
    {
        /// <summary>
        /// The null check means Compare, Equals and the Create results can call the delegate
        /// without testing it first.
        /// </summary>
        public DelegateComparer(Func<T, T, int> compare)
        {
            if (compare == null)
                throw new ArgumentNullException("compare");

            this._compare = compare;
        }

        /// <summary>
        /// Only the sign of the delegate's result matters to sorting, so any negative, zero or
        /// positive value works.
        /// </summary>
        public override int Compare(T x, T y) => _compare(x, y);

        /// <summary>
        /// Equality means comparing as 0. The hash is constant, so items that are equal here
        /// always have the same hash.
        /// </summary>
        public bool Equals(T x, T y) => this.Compare(x, y) == 0;

        /// <summary>
        /// The hash is constant, so any hashed lookup degrades to checking every item with Equals.
        /// </summary>
        public int GetHashCode(T obj) => 0;

        /// <summary>
        /// Keys are compared through the non-generic IComparable.CompareTo, so a value-type key
        /// from the second item is boxed on every comparison.
        /// </summary>
        public static DelegateComparer<T> Create<TKey>(Func<T, TKey> selector)
            where TKey : IComparable
        {
            if (selector == null)
                throw new ArgumentNullException("selector");

            // Throws if the selector returns null for x.
            return new DelegateComparer<T>((x, y) => selector(x).CompareTo(selector(y)));
        }

        public static DelegateComparer<T> Create<TKey1, TKey2>(
            Func<T, TKey1> selector1, Func<T, TKey2> selector2)
            where TKey1 : IComparable
            where TKey2 : IComparable
        {
            if (selector1 == null)
                throw new ArgumentNullException("selector1");

            if (selector2 == null)
                throw new ArgumentNullException("selector2");

            // Compares by the keys in order. A later key is used only when all earlier keys tie.
            return new DelegateComparer<T>((x, y) =>
            {
                int result = selector1(x).CompareTo(selector1(y));

                if (result != 0)
                    return result;

                return selector2(x).CompareTo(selector2(y));
            });
        }

        /// <summary>
        /// The three-key and four-key overloads are typed to return IComparer&lt;T&gt;, so a caller
        /// needs a cast to use the result as an IEqualityComparer&lt;T&gt;.
        /// </summary>
        public static IComparer<T> Create<TKey1, TKey2, TKey3>(
            Func<T, TKey1> selector1, Func<T, TKey2> selector2, Func<T, TKey3> selector3)
            where TKey1 : IComparable
            where TKey2 : IComparable
            where TKey3 : IComparable
        {
            if (selector1 == null)
                throw new ArgumentNullException("selector1");

            if (selector2 == null)
                throw new ArgumentNullException("selector2");

            if (selector3 == null)
                throw new ArgumentNullException("selector3");

            // Each key is read only when every earlier key ties. For example, items (1, "b", 5)
            // and (1, "a", 9) are ordered by the second key, and the third is never read.
            return new DelegateComparer<T>((x, y) =>
            {
                int result = selector1(x).CompareTo(selector1(y));

                if (result != 0)
                    return result;

                result = selector2(x).CompareTo(selector2(y));

                if (result != 0)
                    return result;

                return selector3(x).CompareTo(selector3(y));
            });
        }

        /// <summary>
        /// Follows the same tie-break chain as the three-key overload, with a fourth key as the
        /// last resort.
        /// </summary>
        public static IComparer<T> Create<TKey1, TKey2, TKey3, TKey4>(
            Func<T, TKey1> selector1, Func<T, TKey2> selector2, Func<T, TKey3> selector3, Func<T, TKey4> selector4)
            where TKey1 : IComparable
            where TKey2 : IComparable
            where TKey3 : IComparable
            where TKey4 : IComparable
        {
            if (selector1 == null)
                throw new ArgumentNullException("selector1");

            if (selector2 == null)
                throw new ArgumentNullException("selector2");

            if (selector3 == null)
                throw new ArgumentNullException("selector3");

            if (selector4 == null)
                throw new ArgumentNullException("selector4");

            return new DelegateComparer<T>((x, y) =>
            {
                int result = selector1(x).CompareTo(selector1(y));

                if (result != 0)
                    return result;

                result = selector2(x).CompareTo(selector2(y));

                if (result != 0)
                    return result;

                result = selector3(x).CompareTo(selector3(y));

                if (result != 0)
                    return result;

                return selector4(x).CompareTo(selector4(y));
            });
        }

        /// <summary>
        /// Set once in the constructor and never null after it returns.
        /// </summary>
        private readonly Func<T, T, int> _compare;
    }

    /// <summary>
    /// Unlike DelegateComparer, this class holds no ordering, so it can only decide whether two
    /// items match.
    /// </summary>
    public class DelegateEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> equals;

        /// <summary>
        /// Rejecting a null delegate here keeps Equals from failing later at lookup time.
        /// </summary>
        public DelegateEqualityComparer(Func<T, T, bool> equals)
        {
            if (equals == null)
                throw new ArgumentNullException("equals");

            this.equals = equals;
        }

        public bool Equals(T x, T y) => this.equals(x, y);

        /// <summary>
        /// The hash is constant, so any hashed lookup degrades to checking every item with Equals.
        /// </summary>
        public int GetHashCode(T obj) => 0;
    }
}
