/*
 * A repository that exposes its entities as an IQueryable for LINQ queries.
 */
using System.Linq;

namespace ElneTia.Interfaces.Repository
{
	public interface ICanQueryByLinq<TEntity> : IRepository<TEntity> where TEntity : IEntity
	{
		IQueryable<TEntity> Query();
	}
}
