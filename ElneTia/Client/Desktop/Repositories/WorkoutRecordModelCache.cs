/*
 * Keeps the current member's workout records as models in the base Data list, mirrored by an index
 * for lookup by Id. LoadData fills both on a background task, and the subscription from Initialize
 * then adds, removes and refreshes models as WorkoutRecord entities are persisted. FilteredData is
 * a lazily built search view of Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.EventHandlers;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
    public class WorkoutRecordModelCache : ModelCache<WorkoutRecordModel>, ISearchModelCache<WorkoutRecordModel>, IIndexedModelCache<WorkoutRecordModel, string>
    {
        public WorkoutRecordModelCache(IAccessor accessor) : base(accessor)
        {

        }

        /// <summary>
        /// Built on first read under SyncRoot, so concurrent callers share one derived list rather
        /// than each creating their own.
        /// </summary>
        public IReactiveDerivedList<WorkoutRecordModel> FilteredData
        {
            get
            {
                lock (SyncRoot)
                {
                    return _filteredData ?? (_filteredData = GetFilteredData());
                }
            }
        }

        internal MemberWorkoutModelCache MemberWorkoutModelCache => _memberWorkoutModelCache ?? (_memberWorkoutModelCache = GetDependency<MemberWorkoutModelCache>());

        /// <summary>
        /// CreateModel reads MemberWorkoutModelCache.Data and hands TeamMemberWorkoutModelCache to
        /// each model, so both are listed as prerequisites.
        /// </summary>
        protected override IModelCache[] Prerequisites => new IModelCache[] { MemberWorkoutModelCache, TeamMemberWorkoutModelCache };

        internal TeamMemberWorkoutModelCache TeamMemberWorkoutModelCache
            => _teamMemberWorkoutModelCache ?? (_teamMemberWorkoutModelCache = GetDependency<TeamMemberWorkoutModelCache>());

        internal IVideoPublishers VideoPublishers => _videoPublishers ?? (_videoPublishers = GetDependency<IVideoPublishers>());

        private IWorkoutFileReaderFactory WorkoutFileReaderFactory =>
            _workoutFileReaderFactory ?? (_workoutFileReaderFactory = GetDependency<IWorkoutFileReaderFactory>());

        protected override void Clear()
        {
            // The index is emptied along with the list so Get cannot return a model that Data no
            // longer holds.
            _index.Clear();
            base.Clear();
        }

        public void Filter(string searchTerm)
        {
            // Null or empty clears the term so every model passes; otherwise it is lowercased to
            // match the lowercased Name, so "Ride" finds "Evening RIDE".
            _searchTerm = string.IsNullOrEmpty(searchTerm) ? null : searchTerm.ToLowerInvariant();
            // The filter reads _searchTerm through a closure, so Reset is needed to rerun it over
            // Data.
            FilteredData.Reset();
        }

        private IReactiveDerivedList<WorkoutRecordModel> GetFilteredData()
        {
            // With a term set, models with a null Name are left out; comparing r to l sorts by
            // DateTime descending, newest first.
            var filteredData = Data.CreateDerivedCollection(m => m,
                m => _searchTerm == null || (m.Name != null && m.Name.ToLowerInvariant().Contains(_searchTerm)),
                (l, r) => r.DateTime.CompareTo(l.DateTime));
            filteredData.ChangeTrackingEnabled = true;
            filteredData.Changing.Subscribe(_ =>
            {
                FilteringSubject.OnNext(this);
            });

            return filteredData;
        }

        protected override IDisposable Initialize()
        {
            return OnEntitiesPersisted<WorkoutRecord>().SequentialSubscribeAsync(m =>
            {
                // Records that are already deleted when created get no model.
                var created = m.Created.Where(x => !x.IsDeleted).ToArray();
                // Workouts for all distinct WorkoutIds are fetched in one FindAll and keyed by Id;
                // any missing from it fall back to GetById in CreateModel.
                var workoutCache = UnitOfWork.GetRepository<IWorkoutRepository, Workout>()
                    .FindAll(created.Where(x => x.WorkoutId.HasValue)
                        .Select(x => x.WorkoutId.Value).Distinct().ToArray())
                    .ToDictionary(x => x.Id);
                // Records that CreateModel rejects come back null and are dropped.
                var newModels = created
                    .Select(x => CreateModel(x, workoutCache))
                    .Exclude(null).ToArray();
                return UpdateDataAsync(data =>
                {
                    if (newModels.Any())
                    {
                        AddUnprotected(data, newModels);
                    }

                    if (m.Deleted.Any())
                    {
                        foreach (var entity in m.Deleted)
                        {
                            LogWriter.WriteLine($"OnEntitiesPersisted - Marking WorkoutRecord Deleted. Id: {entity.Id}");
                            // The entity is flagged deleted before its model leaves the list.
                            entity.IsDeleted = true;
                        }

                        RemoveUnprotected(data, x => m.Deleted.Contains(x.WorkoutRecord));
                    }

                    if (m.Saved.Any())
                    {
                        // ToArray snapshots the matches because RemoveUnprotected changes data
                        // during the loop; a saved record now flagged deleted is removed, and any
                        // other is refreshed.
                        foreach (var model in data.Where(x => m.Saved.Contains(x.WorkoutRecord)).ToArray())
                        {
                            model.Refresh();
                            if (model.WorkoutRecord.IsDeleted)
                            {
                                RemoveUnprotected(data, model);
                            }
                            else
                            {
                                model.Refresh();
                            }
                        }
                    }
                });
            });
        }

        private void AddUnprotected(ReactiveList<WorkoutRecordModel> data, params WorkoutRecordModel[] models)
        {
            foreach (var model in models)
            {
                // Dictionary.Add throws on an Id already indexed, so each model may be added only
                // once; data is extended only after all keys are in.
                _index.Add(model.Id, model);
            }

            data.AddRange(models);
        }

        private void RemoveUnprotected(ReactiveList<WorkoutRecordModel> data, System.Func<WorkoutRecordModel, bool> predicate)
        {
            // The matches are copied out before any removal changes data.
            RemoveUnprotected(data, data.Where(predicate).ToArray());
        }

        private void RemoveUnprotected(ReactiveList<WorkoutRecordModel> data, params WorkoutRecordModel[] models)
        {
            foreach (var model in models)
            {
                _index.Remove(model.Id);
                model.Refresh();
            }

            data.RemoveAll(models);
        }

        protected override async Task LoadData()
        {
            using (Profiler.Watch())
            {
                var member = MemberService.CurrentMember;
                // With no current member, nothing is loaded.
                if (member == null)
                {
                    return;
                }

                // The query runs on a pool thread; all Workouts are read into one dictionary, so
                // CreateModel looks each one up in memory first.
                var models = await Task.Run(() =>
                {
                    var workoutRecords = UnitOfWork.Query<WorkoutRecord>()
                        .Where(x => x.MemberId == member.Id && x.IsDeleted == false).OrderByDescending(x => x.DateTime).ToArray();
                    var workoutCache = UnitOfWork.Query<Workout>().ToDictionary(x => x.Id);
                    return workoutRecords
                        .Select(x => CreateModel(x, workoutCache))
                        .Exclude(null).ToArray();
                });
                if (models.Any())
                {
                    await UpdateDataAsync(data => AddUnprotected(data, models));
                }
            }
        }

        private WorkoutRecordModel CreateModel(WorkoutRecord workoutRecord, IDictionary<int, Workout> workoutCache = null)
        {
            Workout workout = null;
            if (workoutRecord.WorkoutId.HasValue)
            {
                // Without a dictionary, or with the Id absent from it, the workout is fetched by
                // Id.
                workout = workoutCache == null || !workoutCache.ContainsKey(workoutRecord.WorkoutId.Value)
                    ? UnitOfWork.GetById<Workout, int>(workoutRecord.WorkoutId.Value)
                    : workoutCache[workoutRecord.WorkoutId.Value];
            }

            // Only outside records are kept without a workout; any other record gives null and is
            // skipped by callers.
            if (workout == null && !workoutRecord.IsOutside)
            {
                return null;
            }

            var memberWorkoutModel = MemberWorkoutModelCache.Data.FirstOrDefault(m => m.WorkoutId == workout?.Id);

            // Likewise, an outside record is kept when there is no matching member workout model.
            if (memberWorkoutModel == null && !workoutRecord.IsOutside)
            {
                return null;
            }
            return CreateModel(workoutRecord, workout, memberWorkoutModel);
        }

        private WorkoutRecordModel CreateModel(WorkoutRecord entity, Workout workout, MemberWorkoutModel memberWorkoutModel)
        {
            // ModelCache points each model back at this cache.
            var workoutRecordModel = new WorkoutRecordModel(entity, workout, memberWorkoutModel,
                TeamMemberWorkoutModelCache, VideoPublishers, WorkoutFileReaderFactory,
                GetDependency<WorkoutRecordFileService>())
            {
                ModelCache = this
            };
            return workoutRecordModel;
        }

        public WorkoutRecordModel Get(string key)
        {
            lock (SyncRoot)
            {
                // An unknown key gives null; the lookup runs under the same lock as FilteredData.
                return _index.TryGetValue(key, out var result) ? result : null;
            }
        }

        private string _searchTerm;
        private IReactiveDerivedList<WorkoutRecordModel> _filteredData;
        private MemberWorkoutModelCache _memberWorkoutModelCache;
        private TeamMemberWorkoutModelCache _teamMemberWorkoutModelCache;
        private IVideoPublishers _videoPublishers;
        private IWorkoutFileReaderFactory _workoutFileReaderFactory;

        /// <summary>
        /// Keyed by model Id and changed only alongside Data in the add and remove helpers.
        /// </summary>
        private readonly Dictionary<string, WorkoutRecordModel> _index = new Dictionary<string, WorkoutRecordModel>();
    }
}
