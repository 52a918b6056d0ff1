/*
 * A repository that fetches one entity by an id of type TKey.
 */
namespace ElneTia.Interfaces.Repository
{
	public interface ICanGetById<TEntity, in TKey> : IRepository<TEntity> where TEntity : IEntity
	{	
		TEntity GetById(TKey id);
	}
}
