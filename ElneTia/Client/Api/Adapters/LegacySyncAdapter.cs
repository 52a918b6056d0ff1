/*
 * Adapts in both directions between entity and model by handing the work to an IMasterAdapter's
 * Load, which is resolved through the accessor on first use and then cached. Model-to-entity
 * adaptation is allowed only when the constructor's delegate returns true. The entity-to-model
 * check keeps the base default.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Client.Api.Adapters
{
    public class LegacySyncAdapter<TEntity, TModel> : SyncAdapter<TEntity, TModel>
        where TEntity : class, IEntity
        where TModel : class, new()
    {
        private readonly Func<TModel, TEntity, bool> _permitAdapt;
        private IMasterAdapter _adapter;


        public LegacySyncAdapter(IAccessor accessor, Func<TModel, TEntity, bool> permitAdapt) : base(accessor)
        {
            _permitAdapt = permitAdapt ?? throw new ArgumentNullException(nameof(permitAdapt));
        }

        public IMasterAdapter Adapter => _adapter ?? (_adapter = GetDependency<IMasterAdapter>());

        protected override Task Adapt(TEntity entity, TModel model)
        {
            // Load runs synchronously; the completed task only satisfies the async signature.
            Adapter.Load(entity, model);
            return Task.FromResult(true);
        }

        protected override Task Adapt(TModel model, TEntity entity)
        {
            Adapter.Load(model, entity);
            return Task.FromResult(true);
        }


        protected override bool PermitAdapt(TModel model, TEntity entity)
        {
            return _permitAdapt(model, entity);
        }
    }
}
