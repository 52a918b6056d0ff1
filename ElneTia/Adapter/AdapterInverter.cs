/*
 * Wraps an adapter from right to left so it can serve as an adapter from left to right. Every call
 * is forwarded to the opposite-direction method with its arguments and lookup unchanged.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    public class AdapterInverter<TLeft, TRight> : IAdapter<TLeft, TRight>
    where TLeft : class
    where TRight : class
    {
        private IAdapter<TRight, TLeft> Adapter { get; set; }

        /// <summary>
        /// An adapter is required; only this constructor sets the wrapped adapter, so it stays
        /// fixed for the inverter's lifetime.
        /// </summary>
        public AdapterInverter(IAdapter<TRight, TLeft> adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            Adapter = adapter;
        }

        public TLeft GetLeftFromRight(TRight right, ILookup<TRight, TLeft> lookup = null)
        {
            return Adapter.GetRightFromLeft(right, lookup);
        }

        public TRight GetRightFromLeft(TLeft left, ILookup<TLeft, TRight> lookup = null)
        {
            return Adapter.GetLeftFromRight(left, lookup);
        }

        public void LoadLeftToRight(TLeft left, TRight right)
        {
            Adapter.LoadRightToLeft(left, right);
        }

        public void LoadRightToLeft(TRight right, TLeft left)
        {
            Adapter.LoadLeftToRight(right, left);
        }
    }
}
