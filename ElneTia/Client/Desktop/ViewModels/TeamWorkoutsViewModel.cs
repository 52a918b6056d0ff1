/*
 * Drives a teams tab: it lists teams from the team cache and, once a team is chosen as Model,
 * shows the workouts from the workout cache that belong to it. The constructor wires reactive
 * pipelines in which the caches' load flags fill GroupModels, GroupsExist and WorkoutModels.
 * Changes to those values or to Model then recompute State and WorkoutCount. SelectGroup and
 * DeselectGroup only set or clear Model, and OnModelChanged resets the derived workout list so its
 * filter runs again against the new team. Select passes a workout to the navigation dependency,
 * which is resolved lazily.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class TeamWorkoutsViewModel : ViewModel<TeamModel>, IWorkoutsViewModel
    {
        #region Variables

        /// <summary>
        /// Shared empty list used while the team cache is not loaded, so GroupModels never holds
        /// null for bindings, GetState or CountWorkouts.
        /// </summary>
        private static readonly IReadOnlyReactiveList<TeamModel> DefaultGroupModels = new ReactiveList<TeamModel>();

        /// <summary>
        /// Kept so that the previous derived list can be disposed when the workout cache emits a
        /// new load state.
        /// </summary>
        private IReactiveDerivedList<WorkoutModel>                            _derivedList;
        private bool                                                          _groupsExist;
        private IWorkoutsTabNavigation<TeamWorkoutsViewModel>                 _navigation;
        private readonly ObservableAsPropertyHelper<TeamWorkoutsState>        _state;
        private IReadOnlyReactiveList<TeamModel>                              _groupModels = DefaultGroupModels;
        private readonly ObservableAsPropertyHelper<string>                   _groupName;
        private IReadOnlyReactiveList<WorkoutModel>                           _workoutModels = WorkoutsViewModel.DefaultItems;
        private readonly ObservableAsPropertyHelper<int>                      _workoutCount;

        #endregion

        #region Constructors

        public TeamWorkoutsViewModel(
            IAccessor accessor,
            IFilteredModelCache<WorkoutModel, WorkoutFilterModel> workoutModelCache,
            ISearchModelCache<TeamModel> teamModelCache) : base(accessor)
        {
            if (teamModelCache    == null) throw new ArgumentNullException(nameof(teamModelCache   ));
            if (workoutModelCache == null) throw new ArgumentNullException(nameof(workoutModelCache));

            EmptyWorkoutsViewModel = accessor.Get<EmptyWorkoutsViewModel>();

            this.WhenAnyValue(vm => vm.Model.Name)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.GroupName, out _groupName)
                .RegisterWith(this);

           // WhenAnyObservable resubscribes to Changed whenever the list property itself is
           // replaced, so both list swaps and item changes reach GetState. State reads EmptyGroups
           // until the first value arrives.
           this.WhenAnyObservable(vm => vm.GroupModels.Changed)
                .Cast<object>()
                .Merge(this.WhenAnyObservable(vm => vm.WorkoutModels.Changed).Cast<object>())
                .Merge(this.WhenAnyValue(vm => vm.Model).Cast<object>())
                .Merge(this.WhenAny(vm => vm.GroupsExist, x => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(a => GetState())
                .ToProperty(this, vm => vm.State, out _state, initialValue: TeamWorkoutsState.EmptyGroups)
                .RegisterWith(this);

            // Recomputed from the same sources as State, except GroupsExist, which CountWorkouts
            // does not read.
            this.WhenAnyValue(vm => vm.Model).Cast<object>().Merge(this.WhenAnyObservable(vm => vm.GroupModels.Changed).Cast<object>())
                .Merge(this.WhenAnyObservable(vm => vm.WorkoutModels.Changed).Cast<object>())
                .Select(a => CountWorkouts()).ToProperty(this, vm => vm.WorkoutCount, out _workoutCount)
                .RegisterWith(this);

            DeselectGroup = ReactiveCommand.CreateFromTask<object, bool>(DoDeselectGroup);
            Join          = ReactiveCommand.CreateFromTask(DoJoin);
            Select        = DisablingCommand.CreateFromTask(DoSelectWorkout);
            SelectGroup   = ReactiveCommand.CreateFromTask<object, bool>(DoSelectGroup);

            // While unloaded, null is pushed, and the GroupModels setter turns it into
            // DefaultGroupModels.
            teamModelCache.IsLoaded.Select(loaded => loaded ? teamModelCache.FilteredData           : null)
                          .ObserveOn(RxApp.MainThreadScheduler)
                          .Subscribe(list => GroupModels = list)
                          .RegisterWith(this);

            // The subscription starts only after the first load. GroupsExist follows the
            // unfiltered Data count, unlike GroupModels, which shows FilteredData, so GetState can
            // tell "no teams at all" from "none shown".
            teamModelCache.IsLoaded.Where(x => x).Take(1)
                          .Subscribe(isLoaded =>
                          {
                              teamModelCache.WhenAnyValue(tm => tm.Data.Count)
                                            .Select(x => x > 0)
                                            .DistinctUntilChanged()
                                            .ObserveOn(RxApp.MainThreadScheduler)
                                            .Subscribe(x => GroupsExist = x)
                                            .RegisterWith(this);
                          });

            // Each load emission builds a new derived collection over FilteredData that keeps only
            // the items passing Filter.
            workoutModelCache.IsLoaded.Select(loaded => loaded ? workoutModelCache.FilteredData.CreateDerivedCollection(m => m, Filter) : null)
                             .ObserveOn(RxApp.MainThreadScheduler)
                             .Subscribe(list =>
                             {
                                 WorkoutModels = list;
                                 // The old list is disposed only after the property points at the
                                 // new one, so bindings never read a disposed list.
                                 _derivedList?.Dispose();
                                 _derivedList = list;
                             })
                             .RegisterWith(this);
        }

        #endregion

        #region Properties

        public ReactiveCommand<object, bool>                      DeselectGroup                { get; }
        public EmptyWorkoutsViewModel                             EmptyWorkoutsViewModel       { get; }
        public bool                                               GroupsExist                  { get { return _groupsExist; } private set { this.RaiseAndSetIfChanged(ref _groupsExist, value); } }
        public ReactiveCommand<Unit, bool>                        Join                         { get; }
        /// <summary>
        /// Resolved on first access and cached in _navigation.
        /// </summary>
        public IWorkoutsTabNavigation<TeamWorkoutsViewModel>      Navigation                   => _navigation ?? (_navigation = this.GetDependency<IWorkoutsTabNavigation<TeamWorkoutsViewModel>>());
        public ReactiveCommand<object, Unit>                      Select                       { get; }
        public ReactiveCommand<object, bool>                      SelectGroup                  { get; }
        public TeamWorkoutsState                                  State                        => _state.Value;

        public IReadOnlyReactiveList<TeamModel> GroupModels { get { return _groupModels; } private set { this.RaiseAndSetIfChanged(ref _groupModels, value ?? DefaultGroupModels); } }

        public string      GroupName                { get { return _groupName.Value;                               } }
        public string      Title                    { get { return "Teams";                                        } }
        public bool        IsAllWorkoutListViewModel{ get; }

        public IReadOnlyReactiveList<WorkoutModel> WorkoutModels { get { return _workoutModels; } private set { this.RaiseAndSetIfChanged(ref _workoutModels, value ?? WorkoutsViewModel.DefaultItems); } }

        public int WorkoutCount => _workoutCount.Value;

        #endregion

        #region Functions

        /// <summary>
        /// EmptyWorkoutsViewModel was obtained in the constructor and is disposed together with
        /// this view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            EmptyWorkoutsViewModel.Dispose();
        }

        private Task<bool> DoDeselectGroup(object obj)
        {
            Model = null;
            return Task.FromResult(true);
        }

        private Task<bool> DoJoin()
        {
            GetDependency<IUrlService>().OpenTeamsBrowser();
            return Task.FromResult(true);
        }

        private Task<bool> DoSelectGroup(object obj)
        {
            // A null argument casts to null and clears the selection, as DeselectGroup does. An
            // argument that is not a TeamModel throws InvalidCastException.
            Model = (TeamModel)obj;
            return Task.FromResult(true);
        }

        private async Task DoSelectWorkout(object obj)
        {
            await Navigation.SelectWorkout(this, (WorkoutModel)obj);
        }

        /// <summary>
        /// A workout belongs to the selected team when any of its team-member entries has a Team
        /// whose Id matches. With no team selected, nothing passes.
        /// </summary>
        private bool Filter(WorkoutModel workoutModel) => Model != null && workoutModel.TeamMemberWorkoutModels.Any(x => x.Team.Id == Model.Id);

        /// <summary>
        /// Example: with a team selected and no matching workouts, the result is EmptyWorkouts.
        /// With no selection and teams in the filtered list, it is Groups. If that list is empty
        /// and no teams exist at all, it is EmptyGroups. If teams exist but none are shown, it is
        /// EmptyGroupWorkouts.
        /// </summary>
        private TeamWorkoutsState GetState()
        {
            if (Model != null)
            {
                if (WorkoutModels?.Any() != true)
                    return TeamWorkoutsState.EmptyWorkouts;
                return TeamWorkoutsState.Workouts;
            }

            if (GroupModels?.Any() == true)
                return TeamWorkoutsState.Groups;
            if (GroupsExist == false)
                return TeamWorkoutsState.EmptyGroups;
            return TeamWorkoutsState.EmptyGroupWorkouts;
        }

        /// <summary>
        /// With no selection, the result is the sum of each team's own WorkoutCount. For example,
        /// teams with 3 and 5 workouts give 8.
        /// </summary>
        private int CountWorkouts()
        {
            if (Model != null)
            {
                return WorkoutModels?.Count ?? 0;
            }

            return GroupModels.Sum(x => x.WorkoutCount);
        }

        /// <summary>
        /// Resetting the derived list rebuilds it from its source, so Filter runs again with the
        /// new Model.
        /// </summary>
        protected override void OnModelChanged() => WorkoutModels?.Reset();

        #endregion
    }
}
