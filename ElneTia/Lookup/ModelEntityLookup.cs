/*
 * Base for lookups from a model to an entity. A derived class registers a function that extracts
 * the entity id from a model, Find loads the entity through the unit of work taken from the
 * accessor, and FindOrCreate falls back to the factory. RegisterGetEntityId must run before any
 * lookup, and Match always throws NotSupportedException.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Interfaces;
using ElneTia.Properties;

namespace ElneTia.Lookup
{
	public abstract class ModelEntityLookup<TModel, TEntity, TKey> : ILookup<TModel, TEntity, EntityFactory<TEntity>>
	  where TEntity : class, IEntity<TKey>
	{
		protected readonly EntityFactory<TEntity> Factory;
	    protected readonly IAccessor Accessor;

		protected ModelEntityLookup(EntityFactory<TEntity> factory, IAccessor accessor)
		{
			Factory = factory;
		    Accessor = accessor;
		}

		private Func<TModel, TKey> GetEntityId { get; set; }

		/// <summary>
		/// Resolved from the accessor on every access rather than cached.
		/// </summary>
		protected IUnitOfWork UnitOfWork => Accessor.Get<IUnitOfWork>();

		protected void RegisterGetEntityId(Func<TModel, TKey> getEntityId)
		{
			if (getEntityId == null) throw new ArgumentNullException(nameof(getEntityId));

			GetEntityId = getEntityId;
		}

		protected TKey GetEntityIdFromModel(TModel @in)
		{
			// Fails with a formatted message naming the entity and lookup types when no id
			// function has been registered.
			if (GetEntityId == null) throw new Exception(string.Format(Resources.GetEntityIdNotRegistered, typeof(TEntity).Name, GetType().Name));

			return GetEntityId(@in);
		}

		/// <summary>
		/// Gets the entity by TKey and, when found, passes it to the unit of work's Save
		/// </summary>
		public virtual TEntity Find(TModel @in)
		{
			if (@in == null)
				return default(TEntity);

			var entity = UnitOfWork.GetById<TEntity, TKey>(GetEntityIdFromModel(@in));
			if (entity != null)
			{
				UnitOfWork.Save<TEntity, TKey>(entity);
			}

			return entity;
		}

		public TEntity FindOrCreate(TModel @in)
		{
            if (@in == null)
                throw new ArgumentNullException(nameof(@in));

			// Calls the virtual Find, so a derived override decides where the entity comes from. A
			// newly created entity is not saved here.
			var entity = Find(@in);
			if (entity == null)
			{
				entity = Factory.Create();
			}

			return entity;
		}

		public void Match(TModel @in, TEntity @out, bool isSource, bool isSynchronized, bool isForeignActive)
		{
			throw new NotSupportedException();
		}
	}
}
