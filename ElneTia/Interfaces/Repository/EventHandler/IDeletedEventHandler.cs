/*
 * Called with the repository and the entity once that entity is deleted.
 */
namespace ElneTia.Interfaces.Repository.EventHandler
{
	public interface IDeletedEventHandler<TEntity> : IRepositoryEventHandler<TEntity>
		where TEntity : class, IEntity
	{
		void OnDeleted(ICanDelete<TEntity> repository, TEntity entity);
	}
}
