/*
 * Queues changes, then commits or rolls them back, and sends entity operations to repositories
 * that come from an accessor and are cached per entity type. Each entity operation asks
 * GetRepository for the capability interface it needs. The first time an entity type is used,
 * ResolveRepository calls CreateRepository to fetch and store that type's repository. Commit has
 * two phases: PerformCommit empties the change list and returns one handler per change, then
 * ExecuteCommittedEvents saves every cached repository and runs those handlers and the commit-wide
 * handlers. Rollback and Undo take changes off the same list and run each one's rollback hooks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Repository;
using ElneTia.Properties;

namespace ElneTia.UnitOfWork
{
    /// <summary>
    /// Collects changes and commits or rolls them back as one unit, with one cached repository per
    /// entity type.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Upper limit on how many async commits run at the same time.
        /// </summary>
        private const int MaxParallel = 5;
        
        /// <summary>
        /// Used to resolve repositories in CreateRepository and, after a commit, all
        /// ICommitEventHandler instances.
        /// </summary>
        protected readonly IAccessor Accessor;
        /// <summary>
        /// Pending changes, shared by commit, rollback and undo; IsDirty and ChangeCount both read
        /// its Count.
        /// </summary>
        protected readonly IChangeList Changes;
        protected readonly IProfiler Profiler;
        /// <summary>
        /// Filled lazily, keyed by the closed IRepository&lt;TEntity&gt; type, and also used as the
        /// lock object. Only repositories resolved so far are saved on commit.
        /// </summary>
        protected readonly IDictionary<System.Type, IRepository> Repositories = new Dictionary<System.Type, IRepository>();

        /// <summary>
        /// PerformCommit, Rollback and both Undo overloads check this again on every pass, so their
        /// loops end once the list is empty.
        /// </summary>
        public bool IsDirty { get { return Changes.Count > 0; } }

        public int ChangeCount { get { return Changes.Count; } }

        public UnitOfWork(IChangeList changes, IAccessor accessor, IProfiler profiler)
        {
            Changes = changes;
            Accessor = accessor;
            Profiler = profiler;
        }

        /// <summary>
        /// The cached object is typed IRepository&lt;TEntity&gt;, so the as-cast succeeds only if
        /// it also implements TRepository (for example ICanDelete&lt;TEntity&gt;). A repository
        /// that lacks the capability gives null here and a NotSupportedException.
        /// </summary>
        public TRepository GetRepository<TRepository, TEntity>()
            where TRepository : class, IRepository<TEntity>
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Concat("UnitOfWork.GetRepository<", typeof (TRepository).Name, ", ", typeof (TEntity).Name, ">")))
            {
                var repository = ResolveRepository<TEntity>() as TRepository;
                if (null == repository)
                    throw new NotSupportedException(string.Format(
                        Resources.NonExistentRepositoryMessage,
                        typeof (TRepository).FullName));

                return repository;
            }
        }

        /// <summary>
        /// Always returns the cached instance, so every call for the same entity type reuses one
        /// repository for the life of this unit of work.
        /// </summary>
        private IRepository<TEntity> ResolveRepository<TEntity>()
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Concat("UnitOfWork.ResolveRepository<", typeof (TEntity).Name, ">")))
            {
                lock (Repositories)
                {
                    var repositoryType = typeof (IRepository<TEntity>);

                    // Checking and creating under the same lock stops two threads from adding the
                    // same key, which would throw.
                    if (!Repositories.ContainsKey(typeof (IRepository<TEntity>)))
                    {
                        CreateRepository<TEntity>();
                    }

                    return Repositories[repositoryType] as IRepository<TEntity>;
                }
            }
        }

        /// <summary>
        /// Runs only inside the Repositories lock taken by ResolveRepository, after ContainsKey has
        /// returned false, so Add never meets an existing key.
        /// </summary>
        private void CreateRepository<TEntity>()
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Concat("UnitOfWork.CreateRepository<", typeof (TEntity).Name, ">")))
            {
                var repositoryType = typeof (IRepository<TEntity>);
                // Checked first so a missing registration gives a clear NotSupportedException.
                if (!Accessor.CanGet(repositoryType))
                {
                    throw new NotSupportedException(string.Format(
                        Resources.NonExistentRepositoryMessage,
                        typeof (IRepository<TEntity>).FullName,
                        typeof (TEntity).FullName));
                }

                // The result is cached as returned; if it were null, the cast in GetRepository
                // would yield null and throw NotSupportedException.
                var repository = Accessor.Get<IRepository<TEntity>>();
                Repositories.Add(repositoryType, repository);
            }
        }

        /// <summary>
        /// Only queues the change; nothing is committed or saved until Commit runs.
        /// </summary>
        public void AddChange(IChange change)
        {
            using (Profiler.Step("UnitOfWork.AddChange"))
            {
                Changes.Add(change);
            }
        }

        public bool AnyChanges(System.Func<IChange, bool> func)
        {
            using (Profiler.Step("UnitOfWork.AnyChanges"))
            {
                return Changes.Any(func);
            }
        }

        /// <summary>
        /// Handlers are returned rather than run, so the caller can save repositories first. If a
        /// change's hooks or Commit throw, the loop stops, and changes already dequeued are not put
        /// back on the list.
        /// </summary>
        protected IDictionary<IChange, System.Action<IChange>> PerformCommit()
        {
            var eventHandlers = new Dictionary<IChange, System.Action<IChange>>(Changes.Count);
            var asyncChanges = new List<IChange>();
            // Changes added while committing are also dequeued in this same loop.
            while (IsDirty)
            {
                // Dequeued before its hooks run, so the change leaves the list even if
                // OnCommitting or Commit throws.
                var change = Changes.Dequeue();
                change.OnCommitting();
                // Async changes are committed after the loop, in parallel. Synchronous ones are
                // committed in queue order.
                if (change.IsAsync)
                    asyncChanges.Add(change);
                else
                    change.Commit();

                // Throws if the same change instance was queued twice.
                eventHandlers.Add(change, c => c.OnCommitted());
            }

            // OnCommitting has already run for these in queue order; only Commit runs in parallel
            // here, with at most MaxParallel at once. For example, 12 async changes never have
            // more than 5 commits running together.
            asyncChanges.ForEachParallel(c => c.Commit(), MaxParallel);

            return eventHandlers;
        }

        /// <summary>
        /// Takes the handlers that PerformCommit returned. It saves repositories, then runs
        /// per-change handlers, then commit-wide handlers, strictly in that order.
        /// </summary>
        protected void ExecuteCommittedEvents(IDictionary<IChange, System.Action<IChange>> eventHandlers)
        {
            IEnumerable<IRepository> repositories;
            lock (Repositories)
            {
                // Takes a copy under the lock, so SaveChanges runs without holding it.
                repositories = Repositories.Values.ToArray();
            }

            // Repositories save before any committed event fires, so handlers see data that is
            // already persisted.
            repositories.ForEach(r => r.SaveChanges());

            // For each change, its OnCommitted handler runs first, then the change may add itself
            // to the set through AddTo.
            var set = new CommitSet();
            eventHandlers.ToList()
                .ForEach(p =>
                {
                    p.Value(p.Key);
                    p.Key.AddTo(set);
                });

            // Commit-wide handlers run only when at least one change added itself to the set.
            if (set.Any())
                Accessor.GetAll<ICommitEventHandler>().ToList()
                    .ForEach(h => h.OnCommitted(set));
        }

        /// <summary>
        /// The returned object holds no state; Commit(object) ignores its argument and commits
        /// every queued change.
        /// </summary>
        public object BeginTransaction() => new object();

        public void Commit(object key) => Commit();

        /// <summary>
        /// PerformCommit finishes, including all async commits, before any repository saves or any
        /// committed event runs.
        /// </summary>
        public virtual void Commit()
        {
            using (Profiler.Step("UnitOfWork.Commit"))
            {
                ExecuteCommittedEvents(PerformCommit());
            }
        }

        /// <summary>
        /// Passes null arguments to the repository's Create.
        /// </summary>
        public TEntity Create<TEntity>()
            where TEntity : IEntity
        {
            using (Profiler.Step("UnitOfWork.Create"))
            {
                return GetRepository<ICanCreate<TEntity>, TEntity>().Create(null);
            }
        }

        public virtual TEntity Create<TEntity>(object args)
            where TEntity : IEntity
        {
            throw new NotSupportedException("Implemented only in NonPortable version");
        }

        public TEntity Create<TEntity>(IDictionary<string, object> args)
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Create<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanCreate<TEntity>, TEntity>().Create(args);
            }
        }

        /// <summary>
        /// Passes null arguments along with the initialization callback.
        /// </summary>
        public TEntity Create<TEntity>(System.Action<TEntity> initialization)
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Create<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanCreate<TEntity>, TEntity>().Create(initialization, null);
            }
        }

        public virtual TEntity Create<TEntity>(System.Action<TEntity> initialization, object args)
            where TEntity : IEntity
        {
            throw new NotSupportedException("Implemented only in NonPortable version");
        }

        public TEntity Create<TEntity>(System.Action<TEntity> initialization, IDictionary<string, object> args)
             where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Create<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanCreate<TEntity>, TEntity>().Create(initialization, args);
            }
        }

        public void Delete<TEntity>(TEntity entity)
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Delete<{0}>", typeof(TEntity).Name)))
            {
                GetRepository<ICanDelete<TEntity>, TEntity>().Delete(entity);
            }
        }

        /// <summary>
        /// A null sequence is treated as empty.
        /// </summary>
        public void DeleteAll<TEntity>(IEnumerable<TEntity> entities)
            where TEntity : IEntity
        {
            (entities ?? Enumerable.Empty<TEntity>()).ForEach(Delete);
        }

        /// <summary>
        /// Needs both ICanQueryByLinq and ICanDelete on the entity's repository. A null predicate
        /// throws before any repository is resolved. If three entities match, Delete is called
        /// three times.
        /// </summary>
        public void DeleteAll<TEntity>(System.Linq.Expressions.Expression<System.Func<TEntity, bool>> predicate)
            where TEntity : IEntity
        {
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            // ToArray gets all the matches before deleting any of them, so the query is not
            // changed while it is read.
            DeleteAll(Query<TEntity>().Where(predicate).ToArray());
        }

        public IEnumerable<TEntity> GetAll<TEntity>()
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.GetAll<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanGetAll<TEntity>, TEntity>().GetAll();
            }
        }

        /// <summary>
        /// TKey must match the key type in ICanGetById&lt;TEntity, TKey&gt; that the repository
        /// implements, or GetRepository throws NotSupportedException.
        /// </summary>
        public TEntity GetById<TEntity, TKey>(TKey id)
            where TEntity : IEntity<TKey>
        {
            using (Profiler.Step(string.Format("UnitOfWork.GetById<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanGetById<TEntity, TKey>, TEntity>().GetById(id);
            }
        }

        public int GetCount<TEntity>()
             where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.GetCount<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanGetCount<TEntity>, TEntity>().GetCount();
            }
        }

        /// <summary>
        /// Each Undo removes one change before rolling it back. If a rollback throws, the remaining
        /// changes stay queued.
        /// </summary>
        public void Rollback()
        {
            using (Profiler.Step("UnitOfWork.Rollback"))
            {
                // Pops from the back each time, so changes are undone newest first.
                while (IsDirty)
                    Undo();
            }
        }

        public IQueryable<TEntity> Query<TEntity>()
            where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Query<{0}>", typeof(TEntity).Name)))
            {
                return GetRepository<ICanQueryByLinq<TEntity>, TEntity>().Query();
            }
        }

        public virtual IQueryable<TEntity> Query<TEntity>(IPredicate<TEntity> predicate)
            where TEntity : IEntity
        {
            throw new NotSupportedException("Implemented only in NonPortable version");
        }

        public virtual IQueryable<TEntity> QueryWhere<TEntity>(IPredicate<TEntity> predicate)
            where TEntity : IEntity
        {
            throw new NotSupportedException("Implemented only in NonPortable version");
        }

        /// <summary>
        /// Forwards to Save&lt;TEntity&gt;; TKey plays no part in the save.
        /// </summary>
        public void Save<TEntity, TKey>(TEntity entity)
             where TEntity : IEntity<TKey>
        {
            Save(entity);
        }

        public void Save<TEntity>(TEntity entity)
             where TEntity : IEntity
        {
            using (Profiler.Step(string.Format("UnitOfWork.Save<{0}>", typeof(TEntity).Name)))
            {
                GetRepository<ICanSave<TEntity>, TEntity>().Save(entity);
            }
        }

        /// <summary>
        /// Does nothing when the list is empty or no change matches. The match is removed from the
        /// list before its rollback hooks run.
        /// </summary>
        public void Undo(System.Func<IChange, bool> predicate)
        {
            using (Profiler.Step("UnitOfWork.Undo"))
            {
                if (!IsDirty)
                    return;

                // Takes the oldest matching change; only that one is undone.
                var changeToUndo = Changes.FirstOrDefault(predicate);
                if (null == changeToUndo)
                    return;

                Changes.Remove(changeToUndo);
                Undo(changeToUndo);
            }
        }

        /// <summary>
        /// Does nothing on an empty list, so calling it repeatedly is harmless.
        /// </summary>
        public void Undo()
        {
            using (Profiler.Step("UnitOfWork.Undo"))
            {
                if (!IsDirty)
                    return;

                Undo(Changes.Pop());
            }
        }

        private void Undo(IChange change)
        {
            // Handlers are notified before and after the repository rollback.
            change.OnRollingBack();
            change.Rollback();
            change.OnRolledBack();
        }
    }
}
