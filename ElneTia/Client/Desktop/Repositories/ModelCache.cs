using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ElneTia.Client.EventHandlers;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Repositories
{
    /// <summary>
    /// Base of the desktop model caches. LoadAsync loads the prerequisite caches first, then starts the
    /// cache's subscriptions (Initialize) and fills it (LoadData); UnloadAsync ends them and empties it.
    /// Data is changed only through UpdateDataAsync, under SyncRoot, on the main thread.
    /// </summary>
    public abstract class ModelCache<TModel> : Component, IModelCache<TModel>
    {
        private readonly BehaviorSubject<bool> _isLoaded = new BehaviorSubject<bool>(false);
        private IDisposable _subscription;

        protected ModelCache(IAccessor accessor) : base(accessor)
        {
        }

        public ReactiveList<TModel> Data { get; } = new ReactiveList<TModel>();

        IReadOnlyReactiveList<TModel> IModelCache<TModel>.Data => Data;

        protected object SyncRoot { get; } = new object();

        protected Subject<object> FilteringSubject { get; } = new Subject<object>();

        public IObservable<object> Filtering => FilteringSubject;

        public IObservable<bool> IsLoaded => _isLoaded;

        protected virtual IModelCache[] Prerequisites => new IModelCache[0];

        public async Task LoadAsync()
        {
            foreach (var prerequisite in Prerequisites)
                await prerequisite.LoadAsync();

            if (_isLoaded.Value)
                return;

            _subscription = Initialize();
            await LoadData();
            _isLoaded.OnNext(true);
        }

        public Task UnloadAsync()
        {
            _subscription?.Dispose();
            _subscription = null;
            Clear();
            _isLoaded.OnNext(false);
            return Task.CompletedTask;
        }

        protected virtual void Clear()
        {
            lock (SyncRoot)
            {
                Data.Clear();
            }
        }

        /// <summary>
        /// Starts the subscriptions that keep the cache in step; they end when the cache unloads.
        /// </summary>
        protected virtual IDisposable Initialize() => null;

        protected abstract Task LoadData();

        protected Task UpdateDataAsync(Action<ReactiveList<TModel>> update)
        {
            return Observable.Start(() =>
            {
                lock (SyncRoot)
                {
                    update(Data);
                }
            }, RxApp.MainThreadScheduler).ToTask();
        }

        /// <summary>
        /// Persisted batches that hold entities of the given type.
        /// </summary>
        protected IObservable<EntitiesPersistedMessage<TEntity>> OnEntitiesPersisted<TEntity>() where TEntity : IEntity
        {
            return Bus.OfType<EntitiesPersistedMessage>()
                .Select(m => m.OfType<TEntity>())
                .Where(m => m.Created.Any() || m.Deleted.Any() || m.Saved.Any());
        }

        protected bool IsCurrentMember(int memberId) => Member != null && Member.Id == memberId;
    }
}
