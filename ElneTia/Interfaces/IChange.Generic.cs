using ElneTia.Interfaces.Repository;

namespace ElneTia.Interfaces
{
	/// <summary>
	/// Describes a category of IEntity change and the
	/// specific entity that will experience the change.
	/// The UnitOfWork responds to changes upon commit.
	/// </summary>
	public interface IChange<TEntity>: IChange where TEntity : IEntity
	{
		/// <summary>
		/// The entity this change applies to; the unit of work acts on it at commit.
		/// </summary>
		TEntity Entity { get; set; }
	}

	/// <summary>
	/// Describes a category of Entity Change with the
	/// generic expectation that the parent UoW can find
	/// both the TEntity and its associated TRepository
	/// </summary>
	public interface IChange<TEntity, TRepository> : IChange<TEntity> where TEntity : IEntity where TRepository : IRepository<TEntity>
	{
		/// <summary>
		/// Repository that carries out the commit or rollback for the entity.
		/// </summary>
		TRepository Repository { get; set; }
	}

	/// <summary>
	/// Entity change whose entity is keyed by TKey.
	/// </summary>
	public interface IChange<TEntity, TKey, TRepository> : IChange<TEntity, TRepository> where TEntity : IEntity<TKey> where TRepository : IRepository<TEntity>
	{
	}
}
