/*
 * Keeps an in-memory dictionary of input-to-output matches filled by Match. Find reads that
 * dictionary and returns the default on a miss, while FindOrCreate falls back to the factory.
 */
using System.Collections.Generic;
using ElneTia.Adapter;
using ElneTia.Interfaces;

namespace ElneTia.Lookup
{
    public class BasicLookup<TIn, TOut> : ILookup<TIn, TOut, BasicFactory<TOut>> 
	{
		private readonly BasicFactory<TOut> factory;
		private readonly IDictionary<TIn, TOut> matches = new Dictionary<TIn, TOut>();

		public BasicLookup(BasicFactory<TOut> factory)
		{
			this.factory = factory;
		}

		public TOut Find(TIn @in)
		{
			return matches.ContainsKey(@in) ? matches[@in] : default(TOut);
		}

        public TOut FindOrCreate(TIn @in)
		{
            // On a miss, the object from factory.Create is returned but not stored, so a later
            // Find for the same input still misses until Match records it.
            return matches.ContainsKey(@in) ? matches[@in] : factory.Create();
		}

		public void Match(TIn @in, TOut @out, bool isSource, bool isSynchronized, bool isForeignActive)
		{
			// Overwrites an existing key instead of calling Add, which would throw on a duplicate
			// key.
			if (matches.ContainsKey(@in))
			{
				matches[@in] = @out;
			}
			else
			{
				matches.Add(@in, @out);
			}
		}
	}
}
