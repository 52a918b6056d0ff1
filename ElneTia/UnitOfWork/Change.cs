/*
 * Base for one pending change in a unit of work, pairing an entity with the repository that will
 * apply it. Subclasses decide how the change is recorded in a CommitSet and how it is committed or
 * rolled back. The four lifecycle methods pass the unit of work and this change to every injected
 * handler. If the handler collection is null, those notifications do nothing. IsAsync is fixed at
 * false.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;

namespace ElneTia.UnitOfWork
{
    public abstract class Change<TEntity, TKey, TRepository> : IChange<TEntity, TKey, TRepository>
       where TEntity : class, IEntity<TKey>
       where TRepository : IRepository<TEntity>
    {
        private readonly IEnumerable<IChangeEventHandler<TEntity, TKey, TRepository>> eventHandlers;
        private readonly IUnitOfWork unitOfWork;

        public abstract void AddTo(CommitSet set);

        public abstract void Commit();

        public bool IsAsync { get { return false; } }

        /// <summary>
        /// The subclasses' Commit methods return without touching the repository when this is true;
        /// their Rollback methods do not check it.
        /// </summary>
        public bool Abort { get; set; }

        public TEntity Entity { get; set; }

        public TRepository Repository { get; set; }

        public abstract void Rollback();

        protected Change(IEnumerable<IChangeEventHandler<TEntity, TKey, TRepository>> eventHandlers, IUnitOfWork unitOfWork)
        {
            this.eventHandlers = eventHandlers;
            this.unitOfWork = unitOfWork;
        }

        private void Notify(System.Action<IChangeEventHandler<TEntity, TKey, TRepository>> notify)
        {
            // The null-conditional skips notification when no handlers were supplied. ToList
            // builds a new list, and ForEach then calls each handler in that list's order.
            eventHandlers?.ToList().ForEach(notify);
        }

        public void OnCommitting()
        {
            Notify(h => h.OnChangeCommitting(unitOfWork, this));
        }

        public void OnCommitted()
        {
            Notify(h => h.OnChangeCommitted(unitOfWork, this));
        }

        public void OnRollingBack()
        {
            Notify(h => h.OnChangeRollingBack(unitOfWork, this));
        }

        public void OnRolledBack()
        {
            Notify(h => h.OnChangeRolledBack(unitOfWork, this));
        }
    }
}
