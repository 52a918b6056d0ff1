/*
 * A predicate that can also take a query and return it through Include.
 */
using System.Linq;

namespace ElneTia.Interfaces
{
	public interface IIncludePredicate<TCandidate> : IPredicate<TCandidate> where TCandidate : IEntity
	{
		IQueryable<TCandidate> Include(IQueryable<TCandidate> candidates);
	}
}
