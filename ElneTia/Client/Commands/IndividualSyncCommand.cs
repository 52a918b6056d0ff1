/*
 * Base for commands that synchronize one entity with the server. It pushes the entity's model,
 * deletes the entity locally if it is marked deleted, commits the unit of work and publishes
 * started, completed, failed or canceled events on the bus. Execution requires Entity to be set
 * and returns early on cancellation. With no network it publishes only a canceled event and
 * contacts nothing. Subclasses supply PushAsync and can switch off pushing or lifecycle callbacks
 * through the virtual properties.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Api.Adapters;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Commands
{
    [DataContract]
    public abstract class IndividualSyncCommand<TEntity, TKey, TModel> : Command where TEntity : class, IEntity<TKey>
                                                                                 where TModel : class, new()
    {
        private ApiClientContext _apiClientContext;
        private ISyncAdapter<TEntity, TModel> _adapter;
        private IMessageBus _bus;
        private FileLogWriter _logWriter;
        private INetworkConnectivityService _networkConnectivityService;
        private IProfiler _profiler;

        public ApiClientContext ApiClientContext => _apiClientContext ?? (_apiClientContext = GetDependency<ApiClientContext>());

        /// <summary>
        /// Uses an adapter registered for this entity and model pair when the accessor can provide
        /// one, and otherwise creates the legacy adapter, passing it PermitAdapt.
        /// </summary>
        public ISyncAdapter<TEntity, TModel> Adapter => _adapter ?? (_adapter = Accessor.CanGet<ISyncAdapter<TEntity, TModel>>() ? Accessor.Get<ISyncAdapter<TEntity, TModel>>() : new LegacySyncAdapter<TEntity, TModel>(Accessor, PermitAdapt));

        public IMessageBus Bus => _bus ?? (_bus = GetDependency<IMessageBus>());

        protected virtual bool CanPush => true;

        public TEntity Entity { get; set; }

        protected virtual bool HandlesEntityLifecycle => true;

        /// <summary>
        /// Entities that don't implement IDeletable are never treated as deletes.
        /// </summary>
        protected virtual bool IsDelete => (Entity as IDeletable)?.IsDeleted ?? false;

        public FileLogWriter LogWriter => _logWriter ?? (_logWriter = new FileLogWriter(GetDependency<IFileLogger>(), GetType()));

        public INetworkConnectivityService NetworkConnectivityService => _networkConnectivityService ?? (_networkConnectivityService = GetDependency<INetworkConnectivityService>());

        public IProfiler Profiler => _profiler ?? (_profiler = GetDependency<IProfiler>());

        /// <summary>
        /// The subclass hook runs first, so if it throws, the local delete and the commit are
        /// skipped and a failed event is published instead.
        /// </summary>
        private async Task Delete()
        {
            Log($"Deleting. Id: {Entity.Id}");
            await DeleteAsync();
            UnitOfWork.Delete(Entity);
        }

        protected virtual Task DeleteAsync() => Task.FromResult(true);

        protected override async Task ExecuteInternalAsync()
        {
            if (Entity == null)
            {
                throw new ArgumentNullException(nameof(Entity));
            }

            if (IsCancellationRequested)
            {
                return;
            }

            Log($"Starting. Id: {Entity.Id}");

            if (NetworkConnectivityService.IsConnected == false)
            {
                Log($"No connectivity. Id: {Entity.Id}");
                // Only the canceled event is published on this path; no started event precedes it.
                Bus.Publish(new IndividualSynchronizationCanceledEvent<TEntity>(Entity));
                return;
            }
            
            using (Profiler.Step($"Sync {typeof(TEntity).Name}[{Entity.Id}]"))
            {
                Bus.Publish(new IndividualSynchronizationStartedEvent<TEntity>(Entity));
                // The exception filter excludes OperationCanceledException, so cancellation
                // propagates to the caller with no failed event, while any other exception is
                // logged and reported as a failed sync.
                try
                {
                    if (CanPush)
                    {
                        await Push();
                    }

                    if (IsDelete)
                    {
                        await Delete();
                    }

                    // The commit follows both push and delete, so a throw in either one skips it.
                    UnitOfWork.Commit();
                    Bus.Publish(new IndividualSynchronizationCompletedEvent<TEntity>(Entity));
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    LogWriter.WriteLine(ex.ToString());
                    Bus.Publish(new IndividualSynchronizationFailedEvent<TEntity>(Entity));
                }
            }

            Log($"Complete. Id: {Entity.Id}");
        }

        protected void Log(string message, bool indexWithLogEntries = false) => LogWriter.WriteLine(message, indexWithLogEntries);

        protected virtual bool PermitAdapt(TModel model, TEntity entity) => true;

        private async Task Push()
        {
            Log($"Pushing. Id: {Entity.Id}");

            var model = new TModel();

            // Both adaptations must succeed: first the entity into a fresh model, then the
            // server's reply back onto the entity. Because && short-circuits, PushAsync is not
            // called when the first fails, and the entity is saved only when both return true.
            if (await Adapter.TryAdapt(Entity, model) && await Adapter.TryAdapt(await PushAsync(model), Entity))
            {
                if (HandlesEntityLifecycle)
                {
                    Entity.OnPushedOrPulled();
                }

                UnitOfWork.Save(Entity);
            }
        }

        protected abstract Task<TModel> PushAsync(TModel model);
    }
}
