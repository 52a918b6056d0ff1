/*
 * Queues entity deletion into a unit of work and holds back deleted-event notifications. Delete
 * records a DeleteChange. CommitDelete registers each of the repository's deleted handlers once
 * per entity, and SaveChanges drains that registry, invoking the handlers with the repository and
 * the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.Repository
{
    public class CanDeleteHelper<TEntity, TKey>
        where TEntity : class, IEntity<TKey>
    {
        private readonly IAccessor _accessor;
        private readonly IEnumerable<IChangeEventHandler<TEntity, TKey, ICanDelete<TEntity>>> _changeEventHandlers;
        private readonly IDictionary<TEntity, List<Action<ICanDelete<TEntity>, TEntity>>> _eventHandlers = new Dictionary<TEntity, List<Action<ICanDelete<TEntity>, TEntity>>>();
        private readonly ICanDelete<TEntity> _repository;

        /// <summary>
        /// Leaves _repository and _changeEventHandlers null. The three-argument constructor chains
        /// here to reuse the accessor null check.
        /// </summary>
        public CanDeleteHelper(IAccessor accessor)
        {
            if (accessor == null) throw new ArgumentNullException("accessor");
            _accessor = accessor;
        }

        public CanDeleteHelper(ICanDelete<TEntity> repository,
            IEnumerable<IChangeEventHandler<TEntity, TKey, ICanDelete<TEntity>>> changeEventHandlers,
            IAccessor accessor) :
                this(accessor)
        {
            _repository = repository;
            _changeEventHandlers = changeEventHandlers;
        }

        private IUnitOfWork UnitOfWork
        {
            get { return _accessor.Get<IUnitOfWork>(); }
        }

        /// <summary>
        /// Casts the repository to IRepository&lt;TEntity&gt; for its handler list, so the
        /// repository must implement it. Callbacks registered here fire only in SaveChanges.
        /// </summary>
        public void CommitDelete(TEntity entity)
        {
            ((IRepository<TEntity>)_repository).EventHandlers.OfType<Interfaces.Repository.EventHandler.IDeletedEventHandler<TEntity>>()
                .ToList()
                .ForEach(h =>
                {
                    List<Action<ICanDelete<TEntity>, TEntity>> list;
                    lock (_eventHandlers)
                    {
                        if (!_eventHandlers.ContainsKey(entity))
                            _eventHandlers.Add(entity, new List<Action<ICanDelete<TEntity>, TEntity>>());
                        list = _eventHandlers[entity];
                    }
                    var item = new Action<ICanDelete<TEntity>, TEntity>(h.OnDeleted);
                    lock (list)
                    {
                        // Contains can match the newly added h.OnDeleted against item because
                        // delegates with the same target and method are equal. A repeated
                        // CommitDelete therefore adds nothing.
                        if (!list.Contains(item))
                            list.Add(h.OnDeleted);
                    }
                });
        }

        public void Delete(TEntity entity)
        {
            ((IRepository<TEntity>)_repository).UnitOfWork.AddChange(new ElneTia.UnitOfWork.Changes.DeleteChange<TEntity, TKey>(_changeEventHandlers, UnitOfWork)
            {
                Entity = entity, Repository = _repository
            });
        }

        public void SaveChanges()
        {
            lock (_eventHandlers)
            {
                // The snapshot keeps the loop valid if a handler re-enters CommitDelete on this
                // thread, since the lock is reentrant. Such registrations wait for the next
                // SaveChanges.
                var bulk = _eventHandlers.ToList();
                _eventHandlers.Clear();
                foreach (var pair in bulk)
                {
                    lock (pair.Value)
                    {
                        pair.Value.ForEach(h => h(_repository, pair.Key));
                    }
                }
            }
        }
    }
}
