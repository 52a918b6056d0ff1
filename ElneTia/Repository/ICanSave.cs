/*
 * Queues entity saves into a unit of work and holds back saved-event notifications, like the
 * create and delete helpers but with no per-entity arguments. Save records a SaveChange,
 * CommitSave registers each saved handler once per entity, and SaveChanges clears the registry and
 * invokes every queued handler. The file also defines the event args that created handlers
 * receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.Repository
{
    public class CanSaveHelper<TEntity, TKey>
        where TEntity : class, IEntity<TKey>
    {
        private readonly IAccessor _accessor;
        private readonly IEnumerable<IChangeEventHandler<TEntity, TKey, ICanSave<TEntity>>> _changeEventHandlers;
        /// <summary>
        /// Pending saved callbacks keyed by entity. An entry exists only between CommitSave and the
        /// next SaveChanges.
        /// </summary>
        private readonly IDictionary<TEntity, List<Action<ICanSave<TEntity>, TEntity>>> _eventHandlers = new Dictionary<TEntity, List<Action<ICanSave<TEntity>, TEntity>>>();
        private readonly ICanSave<TEntity> _repository;

        public CanSaveHelper(ICanSave<TEntity> repository,
            IEnumerable<IChangeEventHandler<TEntity, TKey, ICanSave<TEntity>>> changeEventHandlers,
            IAccessor accessor)
        {
            if (accessor == null) throw new ArgumentNullException("accessor");
            _accessor = accessor;
            _repository = repository;
            _changeEventHandlers = changeEventHandlers;
        }

        private IUnitOfWork UnitOfWork
        {
            get { return _accessor.Get<IUnitOfWork>(); }
        }

        /// <summary>
        /// The repository must also implement IRepository&lt;TEntity&gt; for the cast. Duplicates
        /// are dropped because delegates sharing target and method are equal.
        /// </summary>
        public void CommitSave(TEntity entity)
        {
            ((IRepository<TEntity>)_repository).EventHandlers.OfType<Interfaces.Repository.EventHandler.ISavedEventHandler<TEntity>>()
                .ToList()
                .ForEach(h =>
                {
                    List<Action<ICanSave<TEntity>, TEntity>> list;
                    lock (_eventHandlers)
                    {
                        if (!_eventHandlers.ContainsKey(entity))
                            _eventHandlers.Add(entity, new List<Action<ICanSave<TEntity>, TEntity>>());
                        list = _eventHandlers[entity];
                    }
                    var item = new Action<ICanSave<TEntity>, TEntity>(h.OnSaved);
                    lock (list)
                    {
                        if (!list.Contains(item))
                            list.Add(item);
                    }
                });
        }

        /// <summary>
        /// Records the change only. Saved handlers run later, once CommitSave has queued them and
        /// SaveChanges drains them.
        /// </summary>
        public void Save(TEntity entity)
        {
            ((IRepository<TEntity>)_repository).UnitOfWork.AddChange(new ElneTia.UnitOfWork.Changes.SaveChange<TEntity, TKey>(_changeEventHandlers, UnitOfWork)
            {
                Entity = entity, Repository = _repository
            });
        }

        public void SaveChanges()
        {
            lock (_eventHandlers)
            {
                // Working from a snapshot lets a handler re-enter CommitSave on this thread
                // without breaking the loop. Those additions run on the next SaveChanges.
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

    public class EntityCreatedEventArgs<TEntity> : Interfaces.Repository.EventHandler.IEntityCreatedEventArgs<TEntity>
        where TEntity : class, IEntity
    {
        public EntityCreatedEventArgs(TEntity entity, IDictionary<string, object> args)
        {
            // Entity is mandatory. Args may be null when Create received no arguments.
            if (entity == null) throw new ArgumentNullException("entity");
            Args = args;
            Entity = entity;
        }

        public IDictionary<string, object> Args { get; private set; }

        public TEntity Entity { get; private set; }
    }
}
