/*
 * Gives a filter as an expression tree, so LINQ query providers can translate it.
 */
using System;
using System.Linq.Expressions;

namespace ElneTia.Interfaces
{
	public interface IPredicate<TCandidate> where TCandidate : IEntity
	{
		Expression<Func<TCandidate, bool>> Predicate();
	}
}
