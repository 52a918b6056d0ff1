/*
 * Routes generic find, find-or-create and match calls to the first registered lookup that
 * implements the typed lookup interface for the requested input and output types. Find tolerates a
 * null input by returning null, while FindOrCreate and Match reject nulls with
 * ArgumentNullException. A type pair with no matching lookup raises NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Properties;

namespace ElneTia.Lookup
{
    public class MasterLookup : IMasterLookup
	{
        readonly IList<ILookup> lookups;

		public MasterLookup(IList<ILookup> lookups)
		{
            this.lookups = lookups;
		}

		public TOut Find<TIn, TOut>(TIn @in) where TIn : class where TOut : class
		{
			return @in == null ? default(TOut) : GetLookup<TIn, TOut>().Find(@in);
		}

		public TOut FindOrCreate<TIn, TOut>(TIn @in) where TIn : class where TOut : class
		{
			if (@in == null)
				throw new ArgumentNullException(nameof(@in));

			return GetLookup<TIn, TOut>().FindOrCreate(@in);
		}

		/// <summary>
		/// Qualified with Interfaces to avoid a clash with System.Linq.ILookup&lt;TKey,
		/// TElement&gt;, which is also in scope.
		/// </summary>
		public Interfaces.ILookup<TIn, TOut> GetLookup<TIn, TOut>() where TIn : class where TOut : class
		{
            // List order decides which lookup is used when several implement the same pair of
            // types.
            var obj = lookups.OfType<Interfaces.ILookup<TIn, TOut>>().FirstOrDefault();
            if (obj == null)
                throw new NotSupportedException(string.Format(Resources.NonExistentLookupMessage,
                                                               typeof(Interfaces.ILookup<TIn, TOut>).FullName,
                                                               typeof(TIn).FullName, typeof(TOut).FullName));
            return obj;
		}

        public void Match<TIn, TOut>(TIn @in, TOut @out, bool isSource, bool isSynchronized, bool isForeignActive) where TIn : class where TOut : class
		{
			if (@in == null)
				throw new ArgumentNullException(nameof(@in));

			if (@out == null)
				throw new ArgumentNullException(nameof(@out));

			GetLookup<TIn, TOut>().Match(@in, @out, isSource, isSynchronized, isForeignActive);
		}
	}
}
