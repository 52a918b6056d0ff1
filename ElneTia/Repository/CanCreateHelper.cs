/*
 * Queues entity creation into a unit of work and holds back created-event notifications until
 * SaveChanges. Create builds the entity through the factory and records a CreateChange. It then
 * runs the creating handlers, then the caller's initializer. CommitCreate registers the
 * repository's created handlers for that entity, and SaveChanges fires them once with any args
 * given to Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.Repository
{
    public class CanCreateHelper<TEntity, TKey>
        where TEntity : class, IEntity<TKey>
    {
        private readonly IAccessor _accessor;
        /// <summary>
        /// Args passed to Create, held for each entity until SaveChanges hands them to that
        /// entity's created handlers and removes the entry.
        /// </summary>
        private readonly IDictionary<TEntity, IDictionary<string, object>> _createdArgs =
            new Dictionary<TEntity, IDictionary<string, object>>();

        /// <summary>
        /// Pending created callbacks for each entity. Each inner list has its own lock, so the
        /// duplicate check runs after the outer lock is released.
        /// </summary>
        private readonly IDictionary<TEntity, List<Action<ICanCreate<TEntity>, EntityCreatedEventArgs<TEntity>>>>
            _eventHandlers = new Dictionary<TEntity, List<Action<ICanCreate<TEntity>, EntityCreatedEventArgs<TEntity>>>>();

        private readonly IEnumerable<IChangeEventHandler<TEntity, TKey, ICanCreate<TEntity>>> _changeEventHandlers;
        private readonly ICanCreate<TEntity> _repository;

        public CanCreateHelper(ICanCreate<TEntity> repository,
            IEnumerable<IChangeEventHandler<TEntity, TKey, ICanCreate<TEntity>>> changeEventHandlers,
            IAccessor accessor)
        {
            if (accessor == null) throw new ArgumentNullException("accessor");
            _accessor = accessor;
            _repository = repository;
            _changeEventHandlers = changeEventHandlers;
        }

        private IFactory<TEntity> Factory
        {
            get { return _accessor.Get<IFactory<TEntity>>(); }
        }

        private IUnitOfWork UnitOfWork
        {
            get { return _accessor.Get<IUnitOfWork>(); }
        }

        /// <summary>
        /// The repository must also implement IRepository&lt;TEntity&gt; or the cast throws. This
        /// only registers callbacks; none run until SaveChanges.
        /// </summary>
        public void CommitCreate(TEntity entity)
        {
            ((IRepository<TEntity>)_repository).EventHandlers.OfType<Interfaces.Repository.EventHandler.ICreatedEventHandler<TEntity>>()
                .ToList()
                .ForEach(h =>
                {
                    List<Action<ICanCreate<TEntity>, EntityCreatedEventArgs<TEntity>>> list;
                    lock (_eventHandlers)
                    {
                        if (!_eventHandlers.ContainsKey(entity))
                            _eventHandlers.Add(entity,
                                new List<Action<ICanCreate<TEntity>, EntityCreatedEventArgs<TEntity>>>());
                        list = _eventHandlers[entity];
                    }
                    // Delegates are equal when they share target and method. With handlers h1 and
                    // h2, calling CommitCreate twice for one entity leaves its list as
                    // [h1.OnCreated, h2.OnCreated].
                    var item = new Action<ICanCreate<TEntity>, EntityCreatedEventArgs<TEntity>>(h.OnCreated);
                    lock (list)
                    {
                        if (!list.Contains(item))
                            list.Add(item);
                    }
                });
        }

        public TEntity Create(Action<TEntity> initialization, IDictionary<string, object> args)
        {
            var entity = Factory.Create();
            // Dictionary.Add throws if args are already stored for an equal entity. Null args
            // store nothing, and the handlers later receive null.
            if (args != null)
                _createdArgs.Add(entity, args);

            ((IRepository<TEntity>)_repository).UnitOfWork.AddChange(new ElneTia.UnitOfWork.Changes.CreateChange<TEntity, TKey>(_changeEventHandlers, UnitOfWork)
            {
                Entity = entity, Repository = _repository
            });
            ((IRepository<TEntity>)_repository).EventHandlers.OfType<Interfaces.Repository.EventHandler.ICreatingEventHandler<TEntity>>()
                .ToList()
                .ForEach(h => h.OnCreating(_repository, entity));

            // Runs after the creating handlers, so they see the entity as the factory produced it.
            if (initialization != null) initialization(entity);

            return entity;
        }

        public void SaveChanges()
        {
            lock (_eventHandlers)
            {
                // The snapshot keeps the loop valid if a handler re-enters CommitCreate on this
                // thread, since the lock is reentrant. Such registrations go into the cleared
                // dictionary and wait for the next SaveChanges.
                var bulk = _eventHandlers.ToList();
                _eventHandlers.Clear();
                foreach (var pair in bulk)
                {
                    lock (pair.Value)
                    {
                        IDictionary<string, object> args = null;
                        if (_createdArgs.ContainsKey(pair.Key))
                        {
                            args = _createdArgs[pair.Key];
                            _createdArgs.Remove(pair.Key);
                        }
                        pair.Value.ForEach(h => h(_repository, new EntityCreatedEventArgs<TEntity>(pair.Key, args)));
                    }
                }
            }
        }
    }
}
