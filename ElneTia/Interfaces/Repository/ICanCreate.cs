/*
 * The repository side of creation: Create builds an entity from args, optionally with an
 * initialization callback, while CommitCreate and RollbackCreate settle a created entity.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Interfaces.Repository
{
	public interface ICanCreate<TEntity> : IRepository<TEntity> where TEntity : IEntity
	{
		void CommitCreate(TEntity entity);
		TEntity Create(IDictionary<string, object> args);
		TEntity Create(Action<TEntity> initialization, IDictionary<string, object> args);
		void RollbackCreate(TEntity entity);
	}
}
