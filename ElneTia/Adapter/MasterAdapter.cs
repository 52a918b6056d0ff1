/*
 * Central registry that resolves adapters by their left and right types and caches them per
 * direction. On a miss it asks the accessor for an adapter in the requested direction and, failing
 * that, for the reverse one. It then caches both directions at once, using an AdapterInverter for
 * the side it did not get. Get and Load go through this resolution, and FlushAdapters empties the
 * cache.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Properties;

namespace ElneTia.Adapter
{
    public class MasterAdapter : IMasterAdapter
    {
        private readonly IAccessor accessor;

        private readonly IDictionary<Type, IAdapter> adapters = new Dictionary<Type, IAdapter>();

        public MasterAdapter(IAccessor accessor)
        {
            this.accessor = accessor;
        }

        public TB Get<TA, TB>(TA left) where TA : class where TB : class
        {
            // Passes no lookup, so the adapter's own default lookup applies; a plain
            // AbstractAdapter throws in that case.
            return Get<TA, TB>(left, null);
        }

        public TRight Get<TLeft, TRight>(TLeft left, ILookup<TLeft, TRight> lookup) where TLeft : class where TRight : class
        {
            return GetAdapter<TLeft, TRight>().GetRightFromLeft(left, lookup);
        }

        public IAdapter<TLeft, TRight> GetAdapter<TLeft, TRight>(bool throwIfNotExists = true) where TLeft : class where TRight : class
        {
            lock (adapters)
            {
                Type type = typeof(IAdapter<TLeft, TRight>);

                // CreateAdapter runs inside the lock, so concurrent first requests for a pair
                // resolve it only once.
                if (!adapters.ContainsKey(type) && !CreateAdapter<TLeft, TRight>())
                {
                    if (throwIfNotExists)
                    {
                        throw new NotSupportedException(string.Format(Resources.NonExistentAdapterMessage, typeof(IAdapter<TLeft, TRight>).FullName, typeof(TLeft).FullName, typeof(TRight).FullName));
                    }

                    return null;
                }

                return adapters[type] as IAdapter<TLeft, TRight>;
            }
        }

        private bool CreateAdapter<TLeft, TRight>() where TLeft : class where TRight : class
        {
            Type type = typeof(IAdapter<TLeft, TRight>);
            Type inverseType = typeof(IAdapter<TRight, TLeft>);

            // If the accessor can supply both directions, the forward one wins, and the reverse
            // direction is cached as its inverter rather than as the accessor's own reverse
            // adapter.
            if (accessor.CanGet(type))
            {
                IAdapter<TLeft, TRight> adapter = accessor.Get<IAdapter<TLeft, TRight>>();
                adapters.Add(type, adapter);
                adapters.Add(inverseType, new AdapterInverter<TRight, TLeft>(adapter));
                return true;
            }

            if (accessor.CanGet(inverseType))
            {
                IAdapter<TRight, TLeft> adapter = accessor.Get<IAdapter<TRight, TLeft>>();
                adapters.Add(inverseType, adapter);
                adapters.Add(type, new AdapterInverter<TLeft, TRight>(adapter));
                return true;
            }

            return false;
        }

        public void Load<TLeft, TRight>(TLeft left, TRight right) where TLeft : class where TRight : class
        {
            GetAdapter<TLeft, TRight>().LoadLeftToRight(left, right);
        }

        /// <summary>
        /// Later requests resolve adapters from the accessor again.
        /// </summary>
        public void FlushAdapters()
        {
            lock (adapters)
            {
                adapters.Clear();
            }
        }
    }
}
