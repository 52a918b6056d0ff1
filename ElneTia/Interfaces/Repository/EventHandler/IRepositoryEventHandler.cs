namespace ElneTia.Interfaces.Repository.EventHandler
{
	/// <summary>
	/// Marker of every repository event handler of TEntity.
	/// </summary>
	public interface IRepositoryEventHandler<TEntity> where TEntity : IEntity
	{
	}
}
