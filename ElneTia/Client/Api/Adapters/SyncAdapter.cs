/*
 * Base for two-way adapters between unit-of-work entities and plain models. Derived classes supply
 * Adapt and may refuse work through PermitAdapt, while the shared methods start adaptations in a
 * batch, await them together and roll back entities whose adaptation is refused or fails.
 * Dependencies such as the file store, log writer and unit of work come from the accessor, are
 * resolved on first access and are then cached. Merge builds on the batch Coerce one model at a
 * time, and TryAdapt handles a single pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Api.Adapters
{
    public abstract class SyncAdapter<TEntity, TModel> : ISyncAdapter<TEntity, TModel>
        where TEntity : class, IEntity
        where TModel : class, new()
    {
        private readonly IAccessor _accessor;
        private IFileStore _fileStore;
        private FileLogWriter _logWriter;
        private IUnitOfWork _unitOfWork;

        protected abstract Task Adapt(TModel model, TEntity entity);

        protected SyncAdapter(IAccessor accessor)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        }

        public IFileStore FileStore => _fileStore ?? (_fileStore = GetDependency<IFileStore>());

        public FileLogWriter LogWriter
            => _logWriter ?? (_logWriter = new FileLogWriter(GetDependency<IFileLogger>(), GetType()));

        public IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = GetDependency<IUnitOfWork>());

        /// <summary>
        /// The entity-to-model direction is optional. Derived classes that use Coerce(entities) or
        /// TryAdapt(entity, model) must override this, since the default throws.
        /// </summary>
        protected virtual Task Adapt(TEntity entity, TModel model)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public virtual async Task<TModel[]> Coerce(IList<TEntity> entities)
        {
            if (entities == null) throw new ArgumentNullException(nameof(entities));

            var models = new List<TModel>();
            // Adapt is invoked for every entity as Select is enumerated, each paired with a new
            // TModel passed through AddInline on models; the array is read only after all
            // adaptations finish.
            await Task.WhenAll(entities.Select(e => Adapt(e, models.AddInline(new TModel()))));

            return models.ToArray();
        }

        /// <inheritdoc />
        public virtual async Task<TEntity[]> Coerce(IList<TModel> models, Func<TModel, TEntity> find)
        {
            if (find == null) throw new ArgumentNullException(nameof(find));
            if (models == null) throw new ArgumentNullException(nameof(models));

            var tuples = new List<Tuple<Task, TEntity>>();
            foreach (var model in models)
            {
                var found = find(model);
                // A model without a match gets a new entity from the unit of work, so a refused or
                // failed adaptation has to undo that creation.
                var entity = found ?? UnitOfWork.Create<TEntity>();
                if (!PermitAdapt(model, entity))
                {
                    // Only a newly created entity is undone on refusal; an existing entity found
                    // for the model is left untouched.
                    if (found == null)
                    {
                        ((ITransactable) UnitOfWork).Undo(x => (x as IChange<TEntity>)?.Entity == entity);
                    }
                    continue;
                }

                try
                {
                    tuples.Add(Tuple.Create(Adapt(model, entity), entity));
                }
                catch (Exception e)
                {
                    // Catches exceptions thrown synchronously when Adapt is called, before any
                    // task exists; the undo drops every tracked change whose entity is this one.
                    TrackingLastFileLogger.LastInstance?.WriteLine(e.ToString(), GetType().Name);
                    ((ITransactable) UnitOfWork).Undo(x => (x as IChange<TEntity>)?.Entity == entity);
                }
            }

            try
            {
                await Task.WhenAll(tuples.Select(x => x.Item1));
            }
            catch (Exception)
            {
                // Faulted adaptations are logged and undone below.
            }

            // Faulted pairs are collected first because the loop removes items from tuples.
            // Example: of three models, the second is refused and the third's task faults, so the
            // result holds one entity.
            var faulties = tuples.Where(x => x.Item1.IsFaulted).ToArray();
            for (var i = 0; i < faulties.Length; i++)
            {
                var tuple = faulties[i];
                TrackingLastFileLogger.LastInstance?.WriteLine($"Adapt Error: {tuple.Item1.Exception}", GetType().Name);

                ((ITransactable) UnitOfWork).Undo(x => (x as IChange<TEntity>)?.Entity == tuple.Item2);
                tuples.Remove(tuple);
            }

            return tuples.Select(x => x.Item2).ToArray();
        }

        /// <inheritdoc />
        public virtual async Task<IDictionary<TModel, TEntity>> Merge(IList<TModel> models, Func<TModel, TEntity> find)
        {
            // Coerce runs once per model in sequence, so each adaptation completes before the next
            // begins. Refused or failed models get no entry, and a model listed twice keeps its
            // last entity.
            var merged = new Dictionary<TModel, TEntity>();
            foreach (var model in models)
                foreach (var entity in await Coerce(new[] { model }, find))
                    merged[model] = entity;
            return merged;
        }

        /// <inheritdoc />
        public virtual bool IsEventSource() => true;

        protected T GetDependency<T>() where T : class
        {
            return _accessor.Get<T>();
        }

        protected virtual bool PermitAdapt(TEntity entity, TModel model)
        {
            return true;
        }

        protected virtual bool PermitAdapt(TModel model, TEntity entity)
        {
            return true;
        }


        /// <inheritdoc />
        public async Task<bool> TryAdapt(TEntity entity, TModel model)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (!PermitAdapt(entity, model)) return false;
            await Adapt(entity, model);
            return true;
        }

        /// <inheritdoc />
        public async Task<bool> TryAdapt(TModel model, TEntity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (!PermitAdapt(model, entity)) return false;
            await Adapt(model, entity);
            return true;
        }
    }
}
