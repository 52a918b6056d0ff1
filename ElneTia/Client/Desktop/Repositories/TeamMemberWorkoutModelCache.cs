/*
 * Keeps workout models for the teams the current member belongs to, plus one TeamModel per team,
 * and exposes those teams as a list filtered to teams that have workouts. LoadData builds team
 * models and then their workout models from the repositories. Afterwards, three persistence
 * subscriptions keep the data in step as team workouts, memberships and teams are created or
 * deleted. Two dictionaries are shared state: _teamMap, keyed by team Id, and _models, keyed by
 * workout entity. A workout model can only be created once its team is in _teamMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.EventHandlers;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Repositories
{
    public class TeamMemberWorkoutModelCache : ModelCache<TeamMemberWorkoutModel>, ISearchModelCache<TeamModel>
    {
        /// <summary>
        /// Team models by team Id; CreateModel looks up each workout's team here, so a team must be
        /// registered before its workouts.
        /// </summary>
        private readonly Dictionary<int, TeamModel> _teamMap = new Dictionary<int, TeamModel>();
        /// <summary>
        /// One model per TeamWorkout entity; this blocks duplicate models and maps deleted entities
        /// back to the models that must leave the data.
        /// </summary>
        private readonly Dictionary<TeamWorkout, TeamMemberWorkoutModel> _models = new Dictionary<TeamWorkout, TeamMemberWorkoutModel>();
        /// <summary>
        /// Change tracking lets the derived filtered list respond to property changes on team
        /// models, such as WorkoutCount, and not only to adds and removes.
        /// </summary>
        private readonly ReactiveList<TeamModel> _teamModels = new ReactiveList<TeamModel> { ChangeTrackingEnabled = true };
        private string _searchTerm;
        private IReactiveDerivedList<TeamModel> _filteredTeams;
        private IFilteredModelCache<WorkoutModel, WorkoutFilterModel> _workoutModelCache;

        public TeamMemberWorkoutModelCache(IAccessor accessor)
            : base(accessor)
        {
        }

        IReadOnlyReactiveList<TeamModel> IModelCache<TeamModel>.Data => _teamModels;

        IReactiveDerivedList<TeamModel> ISearchModelCache<TeamModel>.FilteredData
        {
            get
            {
                lock (SyncRoot)
                {
                    // Built once, on first access, under SyncRoot, so every reader gets the same
                    // derived list.
                    return _filteredTeams ?? (_filteredTeams = GetFilteredTeams());
                }
            }
        }

        protected override IModelCache[] Prerequisites => new IModelCache[] {WorkoutModelCache};

        /// <summary>
        /// Resolved once through GetDependency and kept in the field; every TeamModel is given this
        /// same cache.
        /// </summary>
        internal IFilteredModelCache<WorkoutModel, WorkoutFilterModel> WorkoutModelCache => _workoutModelCache ?? (_workoutModelCache = GetDependency<IFilteredModelCache<WorkoutModel, WorkoutFilterModel>>());

        private TeamMemberWorkoutModel CreateModel(TeamWorkout entity)
        {
            // Returns null when the entity already has a model or its team is not cached, for
            // example a workout of a team that was never loaded.
            if (_models.ContainsKey(entity) || !_teamMap.ContainsKey(entity.TeamId))
            {
                return null;
            }

            var model = new TeamMemberWorkoutModel(entity, _teamMap[entity.TeamId]);
            _models.Add(entity, model);

            return model;
        }

        private TeamMemberWorkoutModel[] CreateModels(Team[] teams)
        {
            // Team models are registered first so that CreateModel below finds each workout's
            // TeamId in _teamMap.
            foreach (var team in teams)
            {
                GetOrCreateModel(team);
            }

            return UnitOfWork.GetRepository<ITeamWorkoutRepository, TeamWorkout>().FindAll(teams).Select(CreateModel).Exclude().ToArray();
        }

        void ISearchModelCache<TeamModel>.Filter(string searchTerm)
        {
            _searchTerm = searchTerm.ToLowerInvariant();
            // Reset makes the derived list re-evaluate its items; if FilteredData was never read,
            // there is no list and nothing happens.
            _filteredTeams?.Reset();
        }

        private IReactiveDerivedList<TeamModel> GetFilteredTeams()
        {
            // Identity selector; a team passes only while its WorkoutCount is above zero.
            var filteredCollection = _teamModels.CreateDerivedCollection(model => model, model => model.WorkoutCount > 0);

            filteredCollection.ChangeTrackingEnabled = true;
            // Every change to the filtered list pushes this cache to FilteringSubject.
            filteredCollection.Changing.Subscribe(_ => FilteringSubject.OnNext(this));

            return filteredCollection;
        }

        /// <summary>
        /// Idempotent per team Id: a second call with the same Id returns the existing model and
        /// adds nothing to _teamModels.
        /// </summary>
        private TeamModel GetOrCreateModel(Team entity)
        {
            if (!_teamMap.ContainsKey(entity.Id))
            {
                var model = new TeamModel(entity, this, WorkoutModelCache);

                _teamMap.Add(entity.Id, model);
                _teamModels.Add(model);
            }

            return _teamMap[entity.Id];
        }

        protected override void Clear()
        {
            // Base state is reset first, then both maps and the team list, so a later LoadData
            // starts from empty.
            base.Clear();

            _models.Clear();
            _teamMap.Clear();
            _teamModels.Clear();
        }

        protected override IDisposable Initialize()
        {
            // All three subscriptions go into one CompositeDisposable, so disposing the result
            // ends them together.
            return new CompositeDisposable(new[]
            {
                OnEntitiesPersisted<TeamWorkout>().SequentialSubscribeAsync(async m =>
                {
                    await UpdateDataAsync(data =>
                    {
                        if (m.Deleted.Any())
                        {
                            // Deleted entities with no model are skipped; the others leave the
                            // data before their _models entries are dropped.
                            data.RemoveAll(m.Deleted.Select(x =>
                                _models.ContainsKey(x) ? _models[x] : null).Exclude().ToArray());

                            foreach (var entity in m.Deleted)
                            {
                                _models.Remove(entity);
                            }
                        }

                        if (m.Created.Any())
                        {
                            data.AddRange(m.Created.Select(CreateModel).Exclude().ToArray());
                        }
                    });
                }),
                OnEntitiesPersisted<TeamMember>().SequentialSubscribeAsync(m =>
                {
                    // Only memberships of the current member add teams or remove their workouts.
                    var memberships = m.Created.Where(x => IsCurrentMember(x.MemberId)).ToArray();

                    // Team and workout models are built before UpdateDataAsync runs; with no
                    // matching memberships, FindAll receives an empty Id array.
                    var newModels = CreateModels(UnitOfWork.GetRepository<ITeamRepository, Team>()
                        .FindAll(memberships.Select(x => x.TeamId).ToArray()));

                    return UpdateDataAsync(data =>
                    {
                        if (newModels.Any())
                        {
                            data.AddRange(newModels);
                        }

                        if (m.Deleted.Any())
                        {
                            // Groups the cached workout entities by team; for example, workouts A
                            // and B of team 5 become 5 -> [A, B].
                            var workoutMap = _models.Keys.GroupBy(x => x.TeamId).ToDictionary(g => g.Key, g => g.ToArray());

                            var models = m.Deleted.Where(x => IsCurrentMember(x.MemberId)).Select(x => x.TeamId).Distinct()
                                .SelectMany(x => workoutMap.ContainsKey(x)
                                    ? workoutMap[x].Select(y => _models[y]).ToArray()
                                    : new TeamMemberWorkoutModel[0]).Exclude().ToArray();

                            // The workout models leave the data and the _models entries; the team
                            // stays cached.
                            data.RemoveAll(models);

                            // Reverse lookup: finds the entity keys whose models were just removed
                            // from the data.
                            foreach (var key in _models.Where(x => models.Contains(x.Value)).Select(x => x.Key).ToArray())
                            {
                                _models.Remove(key);
                            }
                        }
                    });
                }),
                OnEntitiesPersisted<Team>().SequentialSubscribeAsync(async m =>
                {
                    await UpdateDataAsync(data =>
                    {
                        if (m.Deleted.Any())
                        {
                            // Only deleted teams that are present in _teamMap are handled here.
                            var removed = m.Deleted.Select(x => _teamMap.ContainsKey(x.Id) ? _teamMap[x.Id] : null).Exclude().ToArray();

                            foreach (var model in removed)
                            {
                                _teamMap.Remove(model.Team.Id);
                            }

                            // Workouts are matched to the deleted entities by their Team, and
                            // those workouts are removed from the data.
                            var workouts = _models.Values.Where(x => m.Deleted.Contains(x.Team)).ToArray();
                            _teamModels.RemoveAll(removed);

                            data.RemoveAll(workouts);
                        }
                    });
                })
            });
        }

        protected override async Task LoadData()
        {
            using (Profiler.Watch())
            {
                // When there is no current member, nothing is loaded and the data stays empty.
                var member = MemberService.CurrentMember;

                if (member == null)
                {
                    return;
                }

                // CreateModels runs on the thread pool; only adding the resulting models goes
                // through UpdateDataAsync.
                var models = await Task.Run(() => CreateModels(UnitOfWork.GetRepository<ITeamRepository, Team>().Get(member)));

                if (models.Any())
                {
                    await UpdateDataAsync(data => data.AddRange(models));
                }
            }
        }
    }
}
