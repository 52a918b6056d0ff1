/*
 * Called with the repository, the new entity and its creation args once the entity is created.
 */
using ElneTia.Interfaces;

namespace ElneTia.Interfaces.Repository.EventHandler
{
	public interface ICreatedEventHandler<TEntity> : IRepositoryEventHandler<TEntity>
		where TEntity : class, IEntity
	{
		void OnCreated(ICanCreate<TEntity> repository, IEntityCreatedEventArgs<TEntity> e);
	}
}
