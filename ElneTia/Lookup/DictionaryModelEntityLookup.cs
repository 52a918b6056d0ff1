/*
 * Resolves entities from a caller-supplied dictionary, keyed by the id that the registered
 * getEntityId function extracts from a model. It does not go through the unit of work, so this
 * Find never calls Save.
 */
using System;
using System.Collections.Generic;
using ElneTia.Adapter;
using ElneTia.Interfaces;

namespace ElneTia.Lookup
{
	public class DictionaryModelEntityLookup<TModel, TEntity, TKey> : ModelEntityLookup<TModel, TEntity, TKey>
		where TEntity : class, IEntity<TKey>
	{
		public DictionaryModelEntityLookup(IDictionary<TKey, TEntity> entities, EntityFactory<TEntity> factory, IAccessor accessor, Func<TModel, TKey> getEntityId)
			: base(factory, accessor)
		{
			if (entities == null)
				throw new ArgumentNullException(nameof(entities));

			if (getEntityId == null)
				throw new ArgumentNullException(nameof(getEntityId));

			Entities = entities;
			RegisterGetEntityId(getEntityId);
		}

		public IDictionary<TKey, TEntity> Entities { get; set; }

		public override TEntity Find(TModel @in)
		{
			var key = GetEntityIdFromModel(@in);

			// A missing key yields null rather than a KeyNotFoundException.
			return Entities.ContainsKey(key) ? Entities[key] : default(TEntity);
		}
	}
}
