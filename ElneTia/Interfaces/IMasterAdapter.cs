/*
 * Entry point over IAdapter pairs: it finds the adapter for two types, maps one object to the
 * other (optionally through a lookup), or loads values across.
 */
namespace ElneTia.Interfaces
{
	public interface IMasterAdapter
	{
		TB Get<TA, TB>(TA left) where TA : class where TB : class;
		TB Get<TA, TB>(TA left, ILookup<TA, TB> lookup) where TA : class where TB : class;
		IAdapter<TA, TB> GetAdapter<TA, TB>(bool throwIfNotExists = true) where TA : class where TB : class;
		void Load<TA, TB>(TA a, TB b) where TA : class where TB : class;
	}
}
