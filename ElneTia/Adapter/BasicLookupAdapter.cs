/*
 * Fixes the lookup adapter to BasicFactory and BasicLookup on both sides, so derived adapters only
 * pass the two lookups and register mappings.
 */
using ElneTia.Lookup;

namespace ElneTia.Adapter
{
    public abstract class BasicLookupAdapter<T, TLeft, TRight> : AbstractLookupAdapter<T, TLeft, BasicFactory<TLeft>, BasicLookup<TRight, TLeft>, TRight, BasicFactory<TRight>, BasicLookup<TLeft, TRight>>
    where T : BasicLookupAdapter<T, TLeft, TRight>
    where TLeft : class
    where TRight : class
    {
        protected BasicLookupAdapter(BasicLookup<TRight, TLeft> lookupLeft, BasicLookup<TLeft, TRight> lookupRight)
            : base(lookupLeft, lookupRight)
        {
        }
    }
}
