/*
 * Deletes an entity, with commit and rollback steps for that deletion.
 */
namespace ElneTia.Interfaces.Repository
{
	public interface ICanDelete<TEntity> : IRepository<TEntity> where TEntity : IEntity
	{
		void Delete(TEntity entity);
		void CommitDelete(TEntity entity);
		void RollbackDelete(TEntity entity);
	}
}
