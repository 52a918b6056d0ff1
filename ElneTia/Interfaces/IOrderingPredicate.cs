using System.Linq;

namespace ElneTia.Interfaces
{
	public interface IOrderingPredicate<TCandidate> : IPredicate<TCandidate> where TCandidate : IEntity
	{
		/// <summary>
		/// When true, Sort orders from largest to smallest.
		/// </summary>
		bool IsDescending { get; }
		/// <summary>
		/// Sorts the supplied query without changing query state
		/// </summary>
		IOrderedQueryable<TCandidate> Sort(IQueryable<TCandidate> candidates);
	}
}
