/*
 * Base repository contracts: a data system name, SaveChanges and an async flag. For one entity
 * type they add its event handlers and its unit of work.
 */
using System.Collections.Generic;
using ElneTia.Interfaces.Repository.EventHandler;

namespace ElneTia.Interfaces
{
	public interface IRepository
	{
		string DataSystemName { get; }
		void SaveChanges();
		bool IsAsync { get; }
	}

	public interface IRepository<TEntity> : IRepository where TEntity : IEntity
	{
		IEnumerable<IRepositoryEventHandler<TEntity>> EventHandlers { get; }
		IUnitOfWork UnitOfWork { get; }
	}
}
