/*
 * A predicate that adds page size, page number and total count for paged queries.
 */
namespace ElneTia.Interfaces
{
	public interface IPagingPredicate<TCandidate> : IPredicate<TCandidate> where TCandidate : IEntity
	{
		int PageSize { get; }
		int PageNumber { get; }
		int TotalCount { get; }
	}
}
