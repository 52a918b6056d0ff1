/*
 * Turns a committed set of entity changes into a bus message. EntitiesPersistedEventHandler wraps
 * each ICommitSet it receives in an EntitiesPersistedMessage and publishes it. Subscribers can
 * narrow that message to one entity type with OfType, test it with Any, and split it by a key with
 * ToDictionary. The untyped message reads through to the set on every access, while the typed
 * message holds its own arrays.
 */
namespace ElneTia.Client.EventHandlers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ElneTia.Client.Interfaces;
	using ElneTia.Interfaces;

	public class EntitiesPersistedEventHandler : ICommitEventHandler
	{
		public EntitiesPersistedEventHandler(IMessageBus bus)
		{
			Bus = bus ?? throw new ArgumentNullException(nameof(bus));
		}

		public IMessageBus Bus { get; }

		public void OnCommitted(ICommitSet set)
		{
			if (set == null)
			{
				throw new ArgumentNullException(nameof(set));
			}

			Bus.Publish(new EntitiesPersistedMessage(set));
		}
	}

	public class EntitiesPersistedMessage
	{
		private readonly ICommitSet _set;

		public EntitiesPersistedMessage(ICommitSet set)
		{
			_set = set ?? throw new ArgumentNullException(nameof(set));
		}

		public IEntity[] Created => _set.Created;

		public IEntity[] Deleted => _set.Deleted;

		public IEntity[] Saved => _set.Saved;

		/// <summary>
		/// Filters each of the three arrays to TEntity; OfType also drops null elements, so the
		/// typed arrays can be shorter than the sources.
		/// </summary>
		public EntitiesPersistedMessage<TEntity> OfType<TEntity>()
			where TEntity : IEntity
		{
			return new EntitiesPersistedMessage<TEntity>(Created.OfType<TEntity>().ToArray(), Deleted.OfType<TEntity>().ToArray(), Saved.OfType<TEntity>().ToArray());
		}
	}

	public class EntitiesPersistedMessage<TEntity>
		where TEntity : IEntity
	{
		public EntitiesPersistedMessage(TEntity[] created, TEntity[] deleted, TEntity[] saved)
		{
			Created = created ?? throw new ArgumentNullException(nameof(created));
			Deleted = deleted ?? throw new ArgumentNullException(nameof(deleted));
			Saved = saved ?? throw new ArgumentNullException(nameof(saved));
		}

		public TEntity[] Created { get; }

		public TEntity[] Deleted { get; }

		public TEntity[] Saved { get; }

		public bool Any()
		{
			return Created.Any() || Deleted.Any() || Saved.Any();
		}

		/// <summary>
		/// Splits the message into one typed message per key. For example, Created [a with key k1]
		/// and Saved [b with key k1, c with key k2] give k1 mapped to Created [a] and Saved [b],
		/// and k2 mapped to Saved [c], with empty arrays where a key has no entities. An empty
		/// message gives an empty dictionary. A selector that returns null throws, because
		/// dictionary keys cannot be null.
		/// </summary>
		public IDictionary<TKey, EntitiesPersistedMessage<TEntity>> ToDictionary<TKey>(Func<TEntity, TKey> selector)
		{
			// group each category by key into arrays of entities.
			var s1 = Created.GroupBy(selector).ToDictionary(g => g.Key, g => g.ToArray());
			var s2 = Deleted.GroupBy(selector).ToDictionary(g => g.Key, g => g.ToArray());
			var s3 = Saved.GroupBy(selector).ToDictionary(g => g.Key, g => g.ToArray());

			// Distinct is needed because one key can appear in several categories, and Add would
			// throw on a repeated key.
			var unique = s1.Concat(s2).Concat(s3).Select(p => p.Key).Distinct();

			// merge the 3 sets, mapping each key to its entities.
			var result = new Dictionary<TKey, EntitiesPersistedMessage<TEntity>>();
			foreach (var u in unique)
			{
				result.Add(u, new EntitiesPersistedMessage<TEntity>(s1.ContainsKey(u) ? s1[u] : new TEntity[0], s2.ContainsKey(u) ? s2[u] : new TEntity[0], s3.ContainsKey(u) ? s3[u] : new TEntity[0]));
			}

			return result;
		}
	}
}
