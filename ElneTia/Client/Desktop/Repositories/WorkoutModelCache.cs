/*
 * Keeps a reactive list of workout models, each pairing a Workout entity with a member workout
 * entry from the member-workout cache. Full loads come from LoadData, both at start and after that
 * cache resets. Incremental changes follow that cache's Add and Remove notifications, and
 * persisted Workout deletions and saves remove or refresh models. An int-keyed index mirrors the
 * list so Get can look models up by Id, and it is only changed together with the list. A lazily
 * built, filtered and sorted derived view is reset whenever the filter model changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.EventHandlers;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ReactiveUI;
using RxApp = ReactiveUI.RxApp;

namespace ElneTia.Client.Desktop.Repositories
{
    public class WorkoutModelCache : ModelCache<WorkoutModel>, IIndexedModelCache<WorkoutModel, int>, IFilteredModelCache<WorkoutModel, WorkoutFilterModel>
    {
        /// <summary>
        /// Dependency fields start null and are filled on first access through the matching private
        /// properties below.
        /// </summary>
        private MemberWorkoutModelCache _memberWorkoutModelCache;
        private IModelCache<TeamMemberWorkoutModel> _teamMemberWorkoutModelCache;
        private IVideoPublishers _videoPublishers;
        private IModelCache<WorkoutRecordModel> _workoutRecordModelCache;
        /// <summary>
        /// Maps WorkoutModel.Id to its model; changed only in AddUnprotected, RemoveUnprotected and
        /// Clear, so it tracks the items added to or removed from Data.
        /// </summary>
        private readonly Dictionary<int, WorkoutModel> _index = new Dictionary<int, WorkoutModel>();

        private IReactiveDerivedList<WorkoutModel> _filteredData;

        public WorkoutModelCache(IAccessor accessor)
            : base(accessor)
        {
        }

        private MemberWorkoutModelCache MemberWorkoutModelCache => _memberWorkoutModelCache ?? (_memberWorkoutModelCache = GetDependency<MemberWorkoutModelCache>());

        private IModelCache<TeamMemberWorkoutModel> TeamMemberWorkoutModelCache => _teamMemberWorkoutModelCache ??
                                                                                   (_teamMemberWorkoutModelCache =
                                                                                       GetDependency<IModelCache<TeamMemberWorkoutModel>>());

        private IVideoPublishers VideoPublishers => _videoPublishers ?? (_videoPublishers = Accessor.Get<IVideoPublishers>());

        private IModelCache<WorkoutRecordModel> WorkoutRecordModelCache => _workoutRecordModelCache ??
                                                                           (_workoutRecordModelCache =
                                                                               GetDependency<IModelCache<WorkoutRecordModel>>());

        public IReactiveDerivedList<WorkoutModel> FilteredData
        {
            get
            {
                lock (SyncRoot)
                {
                    // Built once under SyncRoot, so concurrent first readers share a single
                    // derived list.
                    return _filteredData ?? (_filteredData = GetFilteredData());
                }
            }
        }

        /// <summary>
        /// The member-workout cache is listed because every model here is built from one of its
        /// entries.
        /// </summary>
        protected override IModelCache[] Prerequisites => new IModelCache[] {MemberWorkoutModelCache};

        public WorkoutFilterModel FilterModel { get; } = new WorkoutFilterModel();

        protected override void Clear()
        {
            // The index is cleared alongside the base clear so Get cannot return models from
            // before the clear.
            _index.Clear();
            base.Clear();
        }

        private WorkoutModel CreateModel(Workout workout, MemberWorkoutModel model)
        {
            // MemberId is taken from the member workout entry, not from the Workout.
            return new WorkoutModel(workout, model.MemberId, model, this, TeamMemberWorkoutModelCache,
                WorkoutRecordModelCache, VideoPublishers);
        }

        private IReactiveDerivedList<WorkoutModel> GetFilteredData()
        {
            lock (SyncRoot)
            {
                // Keeps items for which FilterModel.Matches is true, ordered by FilterModel.Sort.
                var data = Data.CreateDerivedCollection(m => m, m => FilterModel.Matches(m),
                    (lhs, rhs) => FilterModel.Sort(lhs, rhs));

                LogWriter.WriteLine($"GetFilteredData count is {data.Count}");

                data.ChangeTrackingEnabled = true;

                // Each pending change to the derived list pushes this cache through
                // FilteringSubject.
                data.Changing.Subscribe(_ =>
                {
                    FilteringSubject.OnNext(this);
                });

                return data;
            }
        }

        protected override IDisposable Initialize()
        {
            // Disposing the returned composite ends all three subscriptions together.
            return new System.Reactive.Disposables.CompositeDisposable
            {
                FilterModel.Changed.Throttle(TimeSpan.FromSeconds(0.2))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        // Throttling means a burst of filter edits produces one Reset, 0.2 s after
                        // the last edit, run on the main thread scheduler.
                        FilteredData.Reset();
                    }),

                MemberWorkoutModelCache.Data.Changed.SequentialSubscribeAsync(async e =>
                {
                    // On Reset, every model is removed and the list is rebuilt by LoadData. Add
                    // and Remove map to OnCreated and OnDeleted, and other actions such as Replace
                    // or Move are ignored.
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                    {
                        await UpdateDataAsync(data => RemoveUnprotected(data, _ => true));
                        await LoadData();
                    }
                    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        await OnCreated(e.NewItems.Cast<MemberWorkoutModel>().ToArray());
                    }
                    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    {
                        await OnDeleted(e.OldItems.Cast<MemberWorkoutModel>().ToArray());
                    }
                }),

                OnEntitiesPersisted<Workout>().SequentialSubscribeAsync(async m =>
                {
                    await UpdateDataAsync(data =>
                    {
                        if (m.Deleted.Any())
                        {
                            // Removes models whose Workout is in the persisted deleted set,
                            // keeping the index in step.
                            RemoveUnprotected(data, x => m.Deleted.Contains(x.Workout));
                        }

                        if (m.Saved.Any())
                        {
                            // ToArray copies the matches first; saved models are refreshed in
                            // place rather than recreated.
                            foreach (var viewModel in data.Where(x => m.Saved.Contains(x.Workout)).ToArray())
                            {
                                viewModel.Refresh();
                            }
                        }
                    });
                })
            };
        }

        private async Task OnCreated(MemberWorkoutModel[] models)
        {
            // Null entries are dropped, and an empty batch returns without querying the
            // repository.
            models = models.Where(x => x != null).ToArray();
            if (!models.Any())
            {
                return;
            }

            var workouts = UnitOfWork.GetRepository<IWorkoutRepository, Workout>()
                .FindAll(models.Select(m => m.WorkoutId).ToArray())
                .ToDictionary(x => x.Id);
            // Every WorkoutId must come back from FindAll; otherwise the dictionary indexer throws
            // KeyNotFoundException.
            var newModels = models.Select(m => CreateModel(workouts[m.WorkoutId], m)).ToArray();

            if (newModels.Any())
            {
                await UpdateDataAsync(data => AddUnprotected(data, newModels));
            }
        }

        private Task OnDeleted(MemberWorkoutModel[] models)
        {
            // Matching uses the array's Contains, i.e. default equality on MemberWorkoutModel.
            return UpdateDataAsync(data => { RemoveUnprotected(data, x => models.Contains(x.MemberWorkoutModel)); });
        }

        private void AddUnprotected(ReactiveList<WorkoutModel> data, params WorkoutModel[] models)
        {
            foreach (var model in models)
            {
                // Dictionary.Add throws on a duplicate Id, before any model reaches the list.
                _index.Add(model.Id, model);
            }

            data.AddRange(models);
        }

        private void RemoveUnprotected(ReactiveList<WorkoutModel> data, Func<WorkoutModel, bool> predicate)
        {
            // Matches are copied first so the list is not modified while it is being enumerated.
            var items = data.Where(predicate).ToArray();
            foreach (var item in items)
            {
                _index.Remove(item.Id);
            }

            data.RemoveAll(items);
        }

        protected override async Task LoadData()
        {
            using (Profiler.Watch())
            {
                LogWriter.WriteLine("ReloadData Start");
                // Without a current member the load ends early, leaving Data unchanged.
                if (MemberService.CurrentMember == null)
                {
                    LogWriter.WriteLine("CurrentMember is null");
                    return;
                }

                // Querying, joining and model creation run on the thread pool; only the final add
                // goes through UpdateDataAsync.
                var models = await Task.Run(() =>
                {
                    Workout[] workouts;
                    using (Profiler.Watch("query"))
                    {
                        workouts = UnitOfWork.Query<Workout>().Where(x => x.IsActive).OrderBy(x => x.Name).ToArray();
                    }

                    Tuple<Workout, MemberWorkoutModel>[] joined;
                    using (Profiler.Watch("join"))
                    {
                        // Join keeps the name order of workouts and yields one model per matching
                        // member entry. For example, active workouts A(Id 1) and B(Id 2) with
                        // member entries for 2 and 2 give two models for B and none for A.
                        joined = workouts.Join(MemberWorkoutModelCache.Data, w => w.Id, m => m.WorkoutId, Tuple.Create)
                            .ToArray();
                    }

                    using (Profiler.Watch("models"))
                    {
                        return joined.Select(t => CreateModel(t.Item1, t.Item2)).ToArray();
                    }
                });

                using (Profiler.Watch("update data"))
                {
                    // Skips the update entirely when nothing was joined.
                    if (models.Any())
                    {
                        await UpdateDataAsync(data => { AddUnprotected(data, models); });
                    }
                }

                LogWriter.WriteLine($"ReloadData Complete. Loaded {models.Length} Workouts");
            }
        }

        public WorkoutModel Get(int key)
        {
            lock (SyncRoot)
            {
                WorkoutModel model;
                // Returns null when no model with that Id is indexed.
                return _index.TryGetValue(key, out model) ? model : null;
            }
        }
    }
}
