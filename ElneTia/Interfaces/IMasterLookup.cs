/*
 * Reaches ILookup tables by their pair of types, so callers can find, find or create, or match
 * objects across two types without holding each lookup.
 */
namespace ElneTia.Interfaces
{
	public interface IMasterLookup
	{
		TOut Find<TIn, TOut>(TIn @in) where TOut : class where TIn : class;
		TOut FindOrCreate<TIn, TOut>(TIn @in) where TOut : class where TIn : class;
		ILookup<TIn, TOut> GetLookup<TIn, TOut>() where TOut : class where TIn : class;
		void Match<TIn, TOut>(TIn @in, TOut @out, bool isSource, bool isSynchronized, bool isForeignActive) where TOut : class where TIn : class;
	}
}
