/*
 * Called with the repository and the entity once the entity is saved.
 */
namespace ElneTia.Interfaces.Repository.EventHandler
{
	public interface ISavedEventHandler<TEntity> : IRepositoryEventHandler<TEntity>
		where TEntity : class, IEntity
	{
		void OnSaved(ICanSave<TEntity> repository, TEntity entity);
	}
}
