/*
 * A repository that can return every entity of its type.
 */
using System.Collections.Generic;

namespace ElneTia.Interfaces.Repository
{
	public interface ICanGetAll<TEntity> : IRepository<TEntity> where TEntity : IEntity
	{
		IEnumerable<TEntity> GetAll();
	}
}
