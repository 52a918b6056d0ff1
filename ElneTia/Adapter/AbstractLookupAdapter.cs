/*
 * Adapter base that owns one lookup per direction, so Get calls work without a lookup argument.
 * LookupLeft yields left objects from right ones, and LookupRight does the reverse.
 */
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    public abstract class AbstractLookupAdapter<T, TLeft, TFactoryLeft, TLookupLeft, TRight, TFactoryRight, TLookupRight> : AbstractAdapter<T, TLeft, TRight>
    where T : AbstractLookupAdapter<T, TLeft, TFactoryLeft, TLookupLeft, TRight, TFactoryRight, TLookupRight>
    where TLeft : class
    where TFactoryLeft : IFactory<TLeft>
    where TLookupLeft : ILookup<TRight, TLeft, TFactoryLeft>
    where TRight : class
    where TFactoryRight : IFactory<TRight>
    where TLookupRight : ILookup<TLeft, TRight, TFactoryRight>
    {
        public readonly TLookupLeft LookupLeft;
        public readonly TLookupRight LookupRight;

        protected AbstractLookupAdapter(TLookupLeft lookupLeft, TLookupRight lookupRight)
        {
            LookupLeft = lookupLeft;
            LookupRight = lookupRight;
        }

        public override TLeft GetLeftFromRight(TRight right, ILookup<TRight, TLeft> lookup = null)
        {
            // A lookup passed by the caller wins; otherwise the stored one is used. The
            // constructor does not check for null, so a null stored lookup falls through to the
            // base NotImplementedException.
            return base.GetLeftFromRight(right, lookup ?? (ILookup<TRight, TLeft>)LookupLeft);
        }

        public override TRight GetRightFromLeft(TLeft left, ILookup<TLeft, TRight> lookup = null)
        {
            return base.GetRightFromLeft(left, lookup ?? (ILookup<TLeft, TRight>)LookupRight);
        }
    }
}
