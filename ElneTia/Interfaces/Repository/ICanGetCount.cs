/*
 * A repository that reports how many entities of its type it holds.
 */
namespace ElneTia.Interfaces.Repository
{
	public interface ICanGetCount<TEntity> : IRepository<TEntity> where TEntity : IEntity
	{
		int GetCount();
	}
}
