using ElneTia.Interfaces;

namespace ElneTia.Client.Messages
{
	/// <summary>
	///     Distributed after an entity is saved to the database
	/// </summary>
	public class EntityPersistedMessage<T>
		where T : IEntity
	{
		/// <summary>
		/// Carries the saved entity and the action that was taken on it.
		/// </summary>
		public EntityPersistedMessage(T entity, EntityPersistedAction action)
		{
			Entity = entity;
			Action = action;
		}

		public T Entity { get; }
		public EntityPersistedAction Action { get; }
	}
}
