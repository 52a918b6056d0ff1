/*
 * A generic repository event handler that relays create, delete and save events for entities of
 * type T to the message bus. It publishes an EntityPersistedMessage<T> tagged Create, Delete or
 * Update. Each callback checks its arguments before publishing. The repository argument is checked
 * for null but otherwise not used.
 */
namespace ElneTia.Client.EventHandlers
{
	using System;
	using ElneTia.Client.Interfaces;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Repository;
	using ElneTia.Interfaces.Repository.EventHandler;

	public class EntityPersistedEventHandler<T> :
		ICreatedEventHandler<T>,
		IDeletedEventHandler<T>,
		ISavedEventHandler<T>
		where T : class, IEntity
	{
		public EntityPersistedEventHandler(IMessageBus bus)
		{
			Bus = bus ?? throw new ArgumentNullException(nameof(bus));
		}

		public IMessageBus Bus { get; }

		public void OnCreated(ICanCreate<T> repository, IEntityCreatedEventArgs<T> args)
		{
			if (args == null)
			{
				throw new ArgumentNullException(nameof(args));
			}

			if (repository == null)
			{
				throw new ArgumentNullException(nameof(repository));
			}

			var entity = args.Entity;
			// A null entity in the created args is skipped without publishing, whereas OnDeleted
			// and OnSaved throw on a null entity.
			if (entity != null)
			{
				Bus.Publish(new Messages.EntityPersistedMessage<T>(entity, Messages.EntityPersistedAction.Create));
			}
		}

		public void OnDeleted(ICanDelete<T> repository, T entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			if (repository == null)
			{
				throw new ArgumentNullException(nameof(repository));
			}

			Bus.Publish(new Messages.EntityPersistedMessage<T>(entity, Messages.EntityPersistedAction.Delete));
		}

		public void OnSaved(ICanSave<T> repository, T entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			if (repository == null)
			{
				throw new ArgumentNullException(nameof(repository));
			}

			// Saves are published with the Update action.
			Bus.Publish(new Messages.EntityPersistedMessage<T>(entity, Messages.EntityPersistedAction.Update));
		}
	}
}
