/*
 * Records the entities created, deleted and saved in a commit, in three separate lists. Null
 * entities are rejected with ArgumentNullException. Each getter returns a new array copy of its
 * list, and Any reports whether any list holds an entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Interfaces
{
	public class CommitSet : ICommitSet
	{
		private readonly List<IEntity> _created = new List<IEntity>();
		private readonly List<IEntity> _deleted = new List<IEntity>();
		private readonly List<IEntity> _saved = new List<IEntity>();

		public IEntity[] Created => _created.ToArray();

		public IEntity[] Deleted => _deleted.ToArray();

		public IEntity[] Saved => _saved.ToArray();

		public void AddCreated(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			Add(entity, _created);
		}

		public void AddDeleted(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			Add(entity, _deleted);
		}

		public void AddSaved(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			Add(entity, _saved);
		}

		private void Add(IEntity entity, List<IEntity> list)
		{
			// Contains uses the entity's Equals, so a repeat is not added twice to the same list,
			// though one entity may sit in more than one list.
			if (!list.Contains(entity))
			{
				list.Add(entity);
			}
		}

		public bool Any()
		{
			return _created.Any() || _deleted.Any() || _saved.Any();
		}
	}
}
