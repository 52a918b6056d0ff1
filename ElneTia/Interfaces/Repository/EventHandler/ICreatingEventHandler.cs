/*
 * Called with the repository and the entity while the entity is being created.
 */
namespace ElneTia.Interfaces.Repository.EventHandler
{
	public interface ICreatingEventHandler<TEntity> : IRepositoryEventHandler<TEntity>
		where TEntity : class, IEntity
	{
		void OnCreating(ICanCreate<TEntity> repository, TEntity entity);
	}
}
