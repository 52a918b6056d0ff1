using ElneTia.Interfaces;

namespace ElneTia.Client.Messages
{
	/// <summary>
	///     Distributed when the delete button is clicked while setting up an entity for deletion,
	///     but before it's actually deleted
	/// </summary>
	public class PreviewEntityDeleteMessage<T>
		where T : IEntity
	{
		/// <summary>
		/// The entity may still be kept; the deletion has not happened yet.
		/// </summary>
		public PreviewEntityDeleteMessage(T entity)
		{
			Entity = entity;
		}

		public T Entity { get; }
	}
}
