/*
 * Synchronizes one entity type with a remote source. ExecuteInternalAsync takes an async lock,
 * checks for a current member and for connectivity, then calls Sync. Sync builds a lookup of local
 * entities keyed by id, pulls models in batches and merges and saves them, deletes local entities
 * missing from the pulled key list, and, when AllowPush is true, pushes selected entities and
 * flagged deletes. Progress goes both to the Progress observable and to the message bus, and
 * start, completion and failure events go to the bus. PullResult builds the lazy sequence of batch
 * downloads and retries a failed batch by halving it, down to single-key fetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using ElneTia.Adapter;
using ElneTia.Client.Api;
using ElneTia.Client.Api.Adapters;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Commands
{
    /// <summary>
    /// Subclasses supply Name and PullModels and may override the virtual hooks for pushing,
    /// deleting, saving and deciding which local entities survive a pull.
    /// </summary>
    [DataContract]
    public abstract class SyncCommand<TModel, TEntity, TKey> : Command, IIndicatesSyncProgress where TModel : class, new()
        where TEntity : class, IEntity<TKey>
    {
        #region Members

        /// <summary>
        /// A static field in a generic class exists once per closed type, so this lock serializes
        /// only syncs that share the same TModel, TEntity and TKey.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        private readonly Subject<SyncProgressEvent> _progress = new Subject<SyncProgressEvent>();
        private           ISyncAdapter<TEntity, TModel> _adapter;
        private           ApiClientContext              _apiClientContext;
        private           IMessageBus                   _bus;
        private           FileLogWriter                 _fileLogWriter;
        /// <summary>
        /// Like the semaphore, this flag is per closed generic type; it is set and cleared only
        /// while the lock is held.
        /// </summary>
        private static    volatile bool                 _isRunning;
        private           INetworkConnectivityService   _networkConnectivityService;
        private           IProfiler                     _profiler;

        #endregion

        #region Constructors

        /// <summary>
        /// The delegate maps a pulled or pushed model to the key it is matched on against existing
        /// entities in Save; null is rejected at once.
        /// </summary>
        protected SyncCommand(Func<TModel, TKey> getEntityId)
        {
            GetEntityId = getEntityId ?? throw new ArgumentNullException(nameof(getEntityId));
        }

        #endregion

        #region Abstract

        protected abstract string Name { get; }

        /// <summary>
        /// Returns the server key lists and the lazy batch downloads; see PullResult for how
        /// batches are fetched and retried.
        /// </summary>
        protected abstract Task<PullResult> PullModels();

        #endregion

        #region Protected Properties

        /// <summary>
        /// True if the ISyncAdapter's Push method should be used (push newly created entities)
        /// </summary>
        protected virtual bool AllowPush => false;

        /// <summary>
        /// Total used for every progress event, set from the pulled FinalKeys count; push progress
        /// also reports against this pull total.
        /// </summary>
        protected int Count { get; set; }

        protected Func<TModel, TKey> GetEntityId { get; }

        /// <summary>
        /// Rebuilt by Initialize at the start of each sync, so it reflects the local store at that
        /// moment and is then changed by saves and deletes.
        /// </summary>
        protected DictionaryModelEntityLookup<TModel, TEntity, TKey> Lookup { get; set; }

        #endregion

        #region Public Properties

        public ISyncAdapter<TEntity, TModel> Adapter
        {
            get
            {
                // Uses a registered adapter when the accessor can resolve one, otherwise wraps the
                // accessor in a LegacySyncAdapter that consults PermitAdapt; the choice is cached
                // on first access.
                return _adapter ?? (_adapter = Accessor.CanGet<ISyncAdapter<TEntity, TModel>>() 
                    ? Accessor.Get<ISyncAdapter<TEntity, TModel>>()
                    : new LegacySyncAdapter<TEntity, TModel>(Accessor, PermitAdapt));
            }
        }

        public ApiClientContext ApiClientContext
        {
            get { return _apiClientContext ?? (_apiClientContext = GetDependency<ApiClientContext>()); }
        }

        public IMessageBus Bus
        {
            get { return _bus ?? (_bus = GetDependency<IMessageBus>()); }
        }

        public FileLogWriter FileLogWriter
        {
            // Uses the runtime type of the concrete command, so log lines are attributed to the
            // subclass rather than this base class.
            get { return _fileLogWriter ?? (_fileLogWriter = new FileLogWriter(GetDependency<IFileLogger>(), GetType())); }
        }

        public Member Member { get; private set; }

        public INetworkConnectivityService NetworkConnectivityService
        {
            get { return _networkConnectivityService ?? (_networkConnectivityService = GetDependency<INetworkConnectivityService>()); }
        }

        public IProfiler Profiler
        {
            get { return _profiler ?? (_profiler = GetDependency<IProfiler>()); }
        }

        public IObservable<SyncProgressEvent> Progress => _progress;

        #endregion

        #region Public Methods

        /// <summary>
        /// Public so other code can hold the same lock and keep this sync from running at the same
        /// time as its own work.
        /// </summary>
        public static Task<IDisposable> AsyncLock() { return Semaphore.AsAsyncLock(); }

        #endregion

        #region Protected Methods

        protected override async Task ExecuteInternalAsync()
        {
            Log("Sync waiting to start.");

            using (await AsyncLock())
            {
                Log("Sync start.");

                // A caller that finds the flag set returns here without syncing and without
                // publishing any bus event.
                if (_isRunning)
                {
                    return;
                }

                _isRunning = true;

                try
                {
                    Member = GetDependency<IMemberService>().CurrentMember;

                    // With no signed-in member nothing is synced and no start or failure event is
                    // published; the finally block still clears the flag.
                    if (Member == null)
                    {
                        return;
                    }

                    // When offline the sync is skipped silently rather than reported as failed.
                    if (NetworkConnectivityService.IsConnected)
                    {
                        await Sync();
                    }
                }
                finally
                {
                    // Cleared in finally so an exception or early return cannot leave later syncs
                    // of this type blocked by the flag.
                    _isRunning = false;

                    Log("Sync end.");
                }
            }
        }

        protected void Log(string message, bool indexWithLogEntries = false) { FileLogWriter.WriteLine(message, indexWithLogEntries); }

        #endregion

        #region Private Methods

        /// <summary>
        /// Pull always runs before Push, and the completion event is built only after both; a
        /// failure in either is logged and turned into a failed event instead of being rethrown,
        /// while cancellation propagates to the caller.
        /// </summary>
        private async Task Sync()
        {
            using (Profiler.Step("Sync " + typeof(TEntity).Name))
            {
                try
                {
                    Bus.Publish(new SynchronizationStartedEvent<TEntity>(DateTime.UtcNow));

                    await Initialize();

                    // Taken before the saves add pulled and pushed records to the lookup.
                    var known = new HashSet<TKey>(Lookup.Entities.Keys);

                    // Pull fills Merged and Deleted on the result before returning, so both lists
                    // below are always set.
                    var result = await Pull();

                    var deleted = new List<TEntity>(result.Deleted);
                    var merged = new List<TEntity>(result.Merged);

                    // Push results are appended after the pulled ones, so the completion event
                    // lists pulled entities first.
                    if (AllowPush)
                    {
                        var pushResult = await Push();

                        deleted.AddRange(pushResult.Deleted);
                        merged.AddRange(pushResult.Merged);
                    }

                    // Merged entities are split on whether their id was known before the sync. The
                    // false group is passed as the first SyncInfo argument and the true group as
                    // the second, and a group with no items is passed as null.
                    var lookup = merged.GroupBy(x => known.Contains(x.Id))
                        .ToDictionary(x => x.Key);

                    var synced = new SyncInfo<TEntity>(
                        DateTime.UtcNow,
                        lookup.ContainsKey(false) ? lookup[false] : null,
                        lookup.ContainsKey(true) ? lookup[true] : null,
                        deleted
                    );

                    Bus.Publish(new SynchronizationCompletedEvent<TEntity>(synced));
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // The full exception text, stack included, goes to the file log, because the
                    // failed event carries only a timestamp.
                    var message = ex.ToString();
                    FileLogWriter.WriteLine(message);

                    Bus.Publish(new SynchronizationFailedEvent<TEntity>(DateTime.Now));
                }
            }
        }

        /// <summary>
        /// If there's any other special things you should need to do when deleting an entity (cleanup files, etc), then do so here.
        /// </summary>
        protected virtual Task DeleteAsync(TEntity entity)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Overrides can narrow this set; whatever is returned becomes the lookup contents and the
        /// only candidates for local deletion.
        /// </summary>
        protected virtual TEntity[] GetExistingEntities()
        {
            // INTENTIONALLY not filtering out deleted entities here.  So we can inform the server about newly deleted entities
            return UnitOfWork.Query<TEntity>().ToArray();
        }

        protected virtual Task<TKey[]> GetPushKeys()
        {
            return Task.FromResult(new TKey[0]);
        }

        protected virtual Task Initialize()
        {
            // Keys the lookup by entity Id; ToDictionary throws if two stored entities share an
            // id, which fails the sync through the catch in Sync.
            Lookup = new DictionaryModelEntityLookup<TModel, TEntity, TKey>(GetExistingEntities().ToDictionary(x => x.Id), Accessor.Get<EntityFactory<TEntity>>(), Accessor, GetEntityId);

            return Task.FromResult(true);
        }

        /// <summary>
        /// If Pull indicates an entity should be deleted, you should not delete it if this method returns true (the entity
        /// should be retained locally)
        /// </summary>
        protected virtual bool CanLocalDelete(TEntity entity)
        {
            if (entity is ICreatable creatable) //IF new , no delete we should only delete if its not new.
            {
                return !creatable.IsNew;
            }

            return true;
        }

        protected virtual ProgressInfo CreateProgressInfo(int complete, int total, string message)
        {
            return new ProgressInfo(complete, total, message);
        }

        /// <summary>
        /// Only marks the entity for deletion in the unit of work; LocalDeleteAll commits once for
        /// the whole set.
        /// </summary>
        protected virtual void LocalDelete(TEntity entity)
        {
            Log($"Locally Deleting Entity. Id: {entity.Id}");

            UnitOfWork.Delete(entity);
        }

        private void LocalDeleteAll(TEntity[] array)
        {
            Log($"Locally Deleting Entities. Count: {array.Length}");

            foreach (var item in array)
            {
                LocalDelete(item);

                // Removing the id from the lookup keeps later steps of the same sync, such as
                // PushDeletes or the known-id check, from seeing the removed entity.
                Lookup.Entities.Remove(item.Id);
            }

            UnitOfWork.Commit();
        }

        /// <summary>
        /// An entity is removed when its id is absent from the server's full key list and
        /// CanLocalDelete allows it; for example, with keys {1,2} and local ids {1,2,3}, entity 3
        /// is deleted unless it is still marked new.
        /// </summary>
        private TEntity[] LocalDeleteBasedOnPull(TKey[] master)
        {
            var array = LocalFindAll(x => !master.Contains(x.Id) && CanLocalDelete(x));

            if (array.Any())
            {
                LocalDeleteAll(array);
            }

            return array;
        }

        private TEntity[] LocalFindAll(Func<TEntity, bool> predicate) { return Lookup.Entities.Values.Where(predicate).ToArray(); }

        protected virtual void OnPulledKeys(TKey[] keys)
        {
            // The cast to ICreatable below would throw for other entity types, so those return
            // here with no change.
            if (!typeof(ICreatable).GetTypeInfo().IsAssignableFrom(typeof(TEntity).GetTypeInfo())) // Only applied to classes extending ICreatable
            {
                return;
            }

            // Gotta do some awkward stuff, since TEntity might be a sqlite type.  Oi.
            var entities = Lookup.Entities.Values
                .Cast<ICreatable>()
                .Where(x => x.IsNew)
                .Cast<TEntity>()
                .Where(x => keys.Contains(x.Id))
                .ToList();

            if (!entities.Any())
            {
                return;
            }

            // Entities whose ids the server returned are no longer new, so the flag is cleared,
            // each one is saved, and a single commit follows.
            foreach (var entity in entities)
            {
                ((ICreatable)entity).IsNew = false;

                UnitOfWork.Save<TEntity, TKey>(entity);
            }

            UnitOfWork.Commit();
        }

        /// <summary>
        /// Each progress event goes both to this command's Progress observable and to the shared
        /// bus, so direct and bus subscribers see the same sequence.
        /// </summary>
        protected void PublishProgress(int complete, int total, string message)
        {
            var e = new SyncProgressEvent<TEntity>(CreateProgressInfo(complete, total, message));

            _progress.OnNext(e);

            Bus.Publish(e);
        }

        private async Task<PullResult> Pull()
        {
            using (Profiler.Step("Pulling " + typeof(TModel).Name))
            {
                var result = await PullModels();

                // FinalKeys, not AllKeys, sets the total because only FinalKeys are downloaded;
                // AllKeys is used below to decide deletions.
                Count = result.FinalKeys.Length;

                // Awaits each lazy download in turn, so batches are fetched and saved one after
                // another rather than in parallel.
                result.Merged = await Save(result.BatchDownloads, "Pulling");

                result.Deleted = LocalDeleteBasedOnPull(result.AllKeys);

                return result;
            }
        }

        private async Task<PushResult> Push()
        {
            using (Profiler.Step("Pushing " + typeof(TModel).Name))
            {
                var result = new PushResult();

                var keys = await GetPushKeys();

                // With no push keys, PushModels and Save are never called, so no push progress
                // events are published.
                result.Merged = keys.Any() ? await Save(await PushModels(keys), "Pushing") : new TEntity[0];

                result.Deleted = await PushDeletes();

                return result;
            }
        }

        private async Task<TEntity[]> PushDeletes()
        {
            // Relies on GetExistingEntities keeping soft-deleted rows, otherwise nothing here
            // would be found.
            var array = LocalFindAll(x => x is IDeletable deletable && deletable.IsDeleted);

            if (!array.Any())
            {
                return array;
            }

            Log($"Pushing Deletes. Count: {array.Length}");

            // The DeleteAsync hooks run concurrently; if any of them throws, WhenAll throws and
            // none of the flagged entities is removed locally.
            await Task.WhenAll(array.Select(DeleteAsync).ToArray());

            LocalDeleteAll(array);

            return array;
        }

        private async Task<IEnumerable<Task<TModel[]>>> PushModels(TKey[] keys)
        {
            var cache = Lookup.Entities;

            // Keys with no entity in the lookup are skipped without any log entry.
            var items = keys.Where(x => cache.ContainsKey(x))
                .Select(x => cache[x])
                .ToArray();

            // Converts the local entities into models; each model then becomes its own one-element
            // batch, so push progress advances one model at a time.
            var models = await Adapter.Coerce(items);

            //Not awaiting - lazy instantiation of PushAsync
            return models.Select(PushAsync)
                .Select(
                    async result =>
                    {
                        var model = await result;

                        return new[] {model};
                    });
        }

        /// <summary>
        /// The default returns the model unchanged, so unless overridden pushing only re-saves the
        /// local copy.
        /// </summary>
        protected virtual Task<TModel> PushAsync(TModel model)
        {
            return Task.FromResult(model);
        }

        /// <summary>
        /// If there's any other special things you should need to do when saving an entity (push stats, etc), then do so here.
        /// </summary>
        protected virtual void Save(TEntity entity)
        {
            ((IEntity)entity).OnPushedOrPulled();

            // Called once per entity inside the transaction that the batch Save opens, so
            // overrides should not commit on their own.
            UnitOfWork.Save<TEntity, TKey>(entity);
        }

        /// <summary>
        /// Runs under the static semaphore that ExecuteInternalAsync holds for the whole sync;
        /// asking for it again here would wait on itself.
        /// </summary>
        private async Task<TEntity[]> Save(TModel[] batch)
        {
            {
                try
                {
                    var existing = Lookup.Entities;

                    // Merge receives Lookup.Find to resolve existing entities and returns entities
                    // keyed by model, which the loop below indexes.
                    var adapted = await Adapter.Merge(batch, Lookup.Find);

                    var key = UnitOfWork.BeginTransaction();

                    foreach (var model in batch)
                    {
                        var _key = GetEntityId(model);

                        // New keys are always saved; an existing entity is replaced only when
                        // PermitAdapt allows it.
                        if (!existing.ContainsKey(_key) || PermitAdapt(model, existing[_key]))
                        {
                            var entity = adapted[model];

                            Save(entity);

                            // Only event-source adapters keep the lookup current per entity; for
                            // other adapters the lookup is emptied after the commit.
                            if (Adapter.IsEventSource())
                            {
                                Lookup.Entities[_key] = entity;
                            }
                        }
                    }

                    using (Profiler.Step("Committing transaction"))
                    {
                        UnitOfWork.Commit(key);
                    }

                    if (!Adapter.IsEventSource())
                    {
                        Lookup.Entities.Clear();
                    }

                    // Returns every adapted entity, including those PermitAdapt kept from being
                    // saved, so the counts and merged lists include them.
                    return adapted.Values.Cast<TEntity>().ToArray();
                }
                catch (Exception ex)
                {
                    var sb = new StringBuilder();

                    sb.AppendLine("Exception saving " + Name);
                    sb.AppendLine(ex.ToString());
                    sb.AppendLine("ElneTia 4.3.1");

                    // Logged here with the command name, then rethrown so the calling Save can
                    // collect it and go on with the remaining batches.
                    LogHost.Default.Error(ex, sb.ToString());

                    throw;
                }
            }
        }

        /// <summary>
        /// The default lets every pulled or pushed model overwrite the local entity with the same
        /// key.
        /// </summary>
        protected virtual bool PermitAdapt(TModel model, TEntity entity) { return true; }

        private async Task<TEntity[]> Save(IEnumerable<Task<TModel[]>> batchPushesOrPulls, string actionName)
        {
            var message = $"{actionName} {Name}...";

            // Publishes an initial zero-progress event even when there are no batches, so
            // subscribers see a start for every pull.
            PublishProgress(0, Count, message);

            var finished = 0;
            var result = new List<TEntity>();
            var exceptions = new List<Exception>();

            foreach (var batchPushOrPull in batchPushesOrPulls)
            {
                try
                {
                    var batch = await batchPushOrPull;

                    var items = await Save(batch);

                    // Progress reports the running number of saved entities; for example, with
                    // Count 250 and batches of 100, 100 and 50, the events are 0, 100, 200 and
                    // 250.
                    PublishProgress(Interlocked.Add(ref finished, items.Length), Count, message);

                    result.AddRange(items);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    exceptions.Add(ex);
                }
            }

            // Failed batches do not stop later ones; all their exceptions are thrown together once
            // every batch has been tried, and Sync turns that into a failed event.
            if (exceptions.Any()) { throw new AggregateException(exceptions); }

            return result.ToArray();
        }

        #endregion

        #region Subclasses

        public class PullResult
        {
            #region Members

            /// <summary>
            /// Failed batches with fewer keys than this are fetched one key at a time; larger ones
            /// are split in half and retried.
            /// </summary>
            private const int BisectThreshold = 4;

            #endregion

            #region Constructors

            /// <summary>
            /// AllKeys is the server's full key set used for deletions, and FinalKeys is the subset
            /// to download; both must be non-null.
            /// </summary>
            public PullResult(FileLogWriter logWriter, TKey[] allKeys, TKey[] finalKeys, Func<TKey[], Task<TModel[]>> fetch, int? batchSize = null)
            {
                if (fetch == null)
                {
                    throw new ArgumentNullException(nameof(fetch));
                }

                if (logWriter == null)
                {
                    throw new ArgumentNullException(nameof(logWriter));
                }

                AllKeys = allKeys ?? throw new ArgumentNullException(nameof(allKeys));
                FinalKeys = finalKeys ?? throw new ArgumentNullException(nameof(finalKeys));

                if (finalKeys.Any())
                {
                    // With no batchSize all final keys form one batch; otherwise Paginate splits
                    // them into batches of that size.
                    var batches = batchSize.HasValue ? finalKeys.Paginate(batchSize.Value).Select(x => x.ToArray()).ToArray() : new[] { finalKeys };

                    // Deferred: a batch's Fetch starts only when the sequence is enumerated, and
                    // enumerating it again would start new requests.
                    BatchDownloads = batches.Select(batch => Fetch(batch, fetch, logWriter));
                }
                else
                {
                    // No keys means no download tasks, so Save publishes only its initial progress
                    // event.
                    BatchDownloads = Enumerable.Empty<Task<TModel[]>>();
                }
            }

            #endregion

            #region Public Properties

            public TKey[] AllKeys { get; }
            public TEntity[] Deleted { get; set; }

            public TKey[] FinalKeys { get; }
            public TEntity[] Merged { get; set; }

            public IEnumerable<Task<TModel[]>> BatchDownloads { get; }

            #endregion

            #region Private Methods

            /// <summary>
            /// Half the key count is passed as the page size and each part goes back through Fetch;
            /// for example, 10 failing keys give two parts of 5, a failing part of 5 is halved
            /// again, and parts under 4 keys drop to single-key fetches.
            /// </summary>
            private static async Task<TModel[]> BisectFetch(TKey[] keys, Func<TKey[], Task<TModel[]>> fetch, FileLogWriter logWriter)
            {
                var output = new List<TModel>();

                var batches = keys.Paginate(keys.Length / 2).ToArray();

                foreach (var batch in batches)
                {
                    output.AddRange(await Fetch(batch.ToArray(), fetch, logWriter));
                }

                return output.ToArray();
            }

            private static async Task<TModel[]> Fetch(TKey[] keys, Func<TKey[], Task<TModel[]>> fetch, FileLogWriter logWriter)
            {
                try
                {
                    // Each fetch attempt, retries included, waits one second first, so a split
                    // batch adds a delay for every sub-request.
                    await Task.Delay(TimeSpan.FromSeconds(1));

                    return await fetch(keys);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                }

                // Any failure other than cancellation reaches this point and falls back to smaller
                // requests instead of failing the batch.
                if (keys.Length < BisectThreshold)
                {
                    return await IndividualFetch(keys, fetch, logWriter);
                }

                return await BisectFetch(keys, fetch, logWriter);
            }

            private static async Task<TModel[]> IndividualFetch(TKey[] keys, Func<TKey[], Task<TModel[]>> fetch, FileLogWriter logWriter)
            {
                var output = new List<TModel>();

                // Keys that still fail are logged and left out, so the returned models can be
                // fewer than the keys requested and no error reaches Save.
                foreach (var key in keys)
                {
                    try
                    {
                        output.AddRange(await fetch(new[] {key}));
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        var sb = new StringBuilder();

                        sb.AppendLine($"Exception retrieving {typeof(TModel)}[{key}]");

                        sb.Append(ex);

                        logWriter.WriteLine(sb.ToString());
                    }
                }

                return output.ToArray();
            }

            #endregion
        }

        /// <summary>
        /// Set by Push and read by Sync to extend the deleted and merged lists.
        /// </summary>
        public class PushResult
        {
            #region Public Properties

            public TEntity[] Deleted { get; set; }
            public TEntity[] Merged { get; set; }

            #endregion
        }

        #endregion
    }
}
