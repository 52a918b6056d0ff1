/*
 * A repository that saves entities, with commit and rollback for saves, built on creation.
 */
namespace ElneTia.Interfaces.Repository
{
	public interface ICanSave<TEntity> : ICanCreate<TEntity> where TEntity : IEntity
	{
		void CommitSave(TEntity entity);
		void RollbackSave(TEntity entity);
		void Save(TEntity entity);
	}
}
