/*
 * Carries a created entity and the args dictionary it was created with.
 */
using System.Collections.Generic;

namespace ElneTia.Interfaces.Repository.EventHandler
{
	public interface IEntityCreatedEventArgs<out TEntity> where TEntity : IEntity
	{
		IDictionary<string, object> Args { get; }
		TEntity Entity { get; }
	}
}
