/*
 * A view model that lists video groups and, once a group is selected as Model, the workouts whose
 * VideoPublisher id matches that group. It is fed by two caches. The video cache supplies
 * GroupModels, and the workout cache supplies a derived list filtered by the current Model,
 * rebuilt each time that cache reports it is loaded. State and WorkoutCount are recomputed
 * whenever either list changes or Model changes; State also reacts to GroupsExist. SelectGroup and
 * DeselectGroup set or clear Model, and Select passes a workout to the tab navigation.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class VideoWorkoutsViewModel : ViewModel<VideoGroupModel>, IWorkoutsViewModel
    {
        /// <summary>
        /// Shared empty list that stands in whenever the video cache has not loaded, so GroupModels
        /// is never null.
        /// </summary>
        private static readonly IReadOnlyReactiveList<VideoGroupModel> DefaultGroupModels =
            new ReactiveList<VideoGroupModel>();

        private IReactiveDerivedList<WorkoutModel> _derivedList;
        private bool _groupsExist;

        private IReadOnlyReactiveList<VideoGroupModel> _groupModels;

        private readonly ObservableAsPropertyHelper<string> _groupName;

        private IWorkoutsTabNavigation<VideoWorkoutsViewModel> _navigation;

        private readonly ObservableAsPropertyHelper<VideoWorkoutsState> _state;

        private readonly ObservableAsPropertyHelper<int> _workoutCount;

        private IReadOnlyReactiveList<WorkoutModel> _workoutModels;

        public VideoWorkoutsViewModel(IAccessor accessor,
            IFilteredModelCache<WorkoutModel, WorkoutFilterModel> workoutModelCache,
            ISearchModelCache<VideoGroupModel> videoModelCache) : base(accessor)
        {
            // Both lists get their empty defaults before any subscription, so the
            // WhenAnyObservable calls on their Changed streams always have a list to observe.
            _groupModels = DefaultGroupModels;
            _workoutModels = WorkoutsViewModel.DefaultItems;

            if (videoModelCache == null)
            {
                throw new ArgumentNullException(nameof(videoModelCache));
            }

            if (workoutModelCache == null)
            {
                throw new ArgumentNullException(nameof(workoutModelCache));
            }
            EmptyWorkoutsViewModel = accessor.Get<EmptyWorkoutsViewModel>();

            this.WhenAnyValue(vm => vm.Model.Name).ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.GroupName, out _groupName)
                .RegisterWith(this);

            // The four triggers are cast to object only so they can be merged; each one just
            // prompts GetState to re-read the current properties. State reads EmptyGroups until
            // the first trigger arrives.
            this.WhenAnyObservable(vm => vm.GroupModels.Changed)
                .Cast<Object>()
                .Merge(this.WhenAnyObservable(vm => vm.WorkoutModels.Changed))
                .Merge(this.WhenAnyValue(vm => vm.Model))
                .Merge(this.WhenAny(vm => vm.GroupsExist, x =>
                    x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(a => GetState())
                .ToProperty(this, vm => vm.State, out _state, VideoWorkoutsState.EmptyGroups)
                .RegisterWith(this);

            // Uses the same triggers as State except GroupsExist, because CountWorkouts does not
            // depend on it.
            this.WhenAnyValue(vm => vm.Model)
                .Cast<Object>()
                .Merge(this.WhenAnyObservable(vm => vm.GroupModels.Changed))
                .Merge(this.WhenAnyObservable(vm => vm.WorkoutModels.Changed))
                .Select(a => CountWorkouts())
                .ToProperty(this, vm => vm.WorkoutCount, out _workoutCount)
                .RegisterWith(this);

            Select = DisablingCommand.CreateFromTask(DoSelect);
            SelectGroup = ReactiveCommand.CreateFromTask<Object, bool>(DoSelectGroup);
            DeselectGroup = ReactiveCommand.CreateFromTask<Object, bool>(DoDeselectGroup);

            // Each IsLoaded value replaces GroupModels; false yields null, which the setter turns
            // into DefaultGroupModels.
            videoModelCache.IsLoaded
                .Select(loaded =>
                {
                    if (!loaded)
                    {
                        return null;
                    }
                    return videoModelCache.FilteredData;
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(list => GroupModels = list)
                .RegisterWith(this);

            // Only after the first true value is the count watch set up, and Take(1) keeps it from
            // being set up more than once. DistinctUntilChanged then reports only flips between
            // empty and non-empty data.
            videoModelCache.IsLoaded.Where(x => x)
                .Take(1)
                .Subscribe(a =>
                {
                    videoModelCache.WhenAnyValue(x => x.Data.Count).Select(x => x > 0)
                        .DistinctUntilChanged()
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x =>
                            GroupsExist = x)
                        .RegisterWith(this);
                });

            workoutModelCache.IsLoaded
                .Select(loaded =>
                {
                    if (!loaded)
                    {
                        return null;
                    }
                    // Filter reads Model each time it runs, so the derived list is only correct
                    // for a new Model after OnModelChanged resets it.
                    return workoutModelCache.FilteredData.CreateDerivedCollection(m => m, Filter);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(list =>
                {
                    // The new list is published first, then the previous derived list is disposed
                    // and the new one is kept so the next load can dispose it.
                    WorkoutModels = list;
                    _derivedList?.Dispose();
                    _derivedList = list;
                })
                .RegisterWith(this);
        }

        public ReactiveCommand<object, bool> DeselectGroup { get; }

        public EmptyWorkoutsViewModel EmptyWorkoutsViewModel { get; }

        public bool GroupsExist
        {
            get => _groupsExist;
            private set => this.RaiseAndSetIfChanged(ref _groupsExist, value);
        }

        public IReadOnlyReactiveList<VideoGroupModel> GroupModels
        {
            get => _groupModels;
            private set => this.RaiseAndSetIfChanged(ref _groupModels, value ?? DefaultGroupModels);
        }

        public string GroupName => _groupName.Value;

        public IWorkoutsTabNavigation<VideoWorkoutsViewModel> Navigation
        {
            // Resolved on first access and cached afterwards.
            get => _navigation ?? (_navigation = this.GetDependency<IWorkoutsTabNavigation<VideoWorkoutsViewModel>>());
        }

        public ReactiveCommand<object, Unit> Select { get; }
        public ReactiveCommand<object, bool> SelectGroup { get; }

        public VideoWorkoutsState State => _state.Value;
        public string Title => "Video";
        public bool IsAllWorkoutListViewModel { get; }
        public int WorkoutCount => _workoutCount.Value;

        public IReadOnlyReactiveList<WorkoutModel> WorkoutModels
        {
            get => _workoutModels;
            private set => this.RaiseAndSetIfChanged(ref _workoutModels, value ?? WorkoutsViewModel.DefaultItems);
        }

        private int CountWorkouts()
        {
            // With a group selected this is the size of the filtered list; otherwise it is the sum
            // over groups, e.g. groups holding 3 and 5 workouts give 8.
            return (Model != null) ? WorkoutModels.Count : GroupModels.Sum(x => x.WorkoutCount);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The EmptyWorkoutsViewModel obtained in the constructor is disposed along with this
            // view model.
            EmptyWorkoutsViewModel.Dispose();
        }

        private Task<bool> DoDeselectGroup(object obj)
        {
            Model = null;
            return Task.FromResult(true);
        }

        private async Task DoSelect(object obj)
        {
            // The command parameter is cast directly, so a parameter that is not a WorkoutModel
            // throws.
            await Navigation.SelectWorkout(this, (WorkoutModel)obj);
        }

        private Task<bool> DoSelectGroup(object obj)
        {
            Model = (VideoGroupModel)obj;
            return Task.FromResult(true);
        }

        /// <summary>
        /// With no Model nothing passes, and workouts without a VideoPublisher never match a group.
        /// </summary>
        private bool Filter(WorkoutModel workoutModel)
        {
            var model = Model;
            return model != null && workoutModel.VideoPublisher?.Id == model.Id;
        }

        private VideoWorkoutsState GetState()
        {
            // A selected group decides first: Workouts if its filtered list has items, else
            // EmptyWorkouts. Without one, a non-empty group list gives Groups. Otherwise
            // GroupsExist separates loaded data with no listed groups (EmptyGroupWorkouts) from no
            // data at all (EmptyGroups).
            if (Model != null)
            {
                return ((WorkoutModels?.Any()).GetValueOrDefault()) ? VideoWorkoutsState.Workouts : VideoWorkoutsState.EmptyWorkouts;
            }

            if ((GroupModels?.Any()).GetValueOrDefault())
            {
                return VideoWorkoutsState.Groups;
            }
            return GroupsExist ? VideoWorkoutsState.EmptyGroupWorkouts : VideoWorkoutsState.EmptyGroups;
        }

        protected override void OnModelChanged()
        {
            // Resetting makes the derived list run Filter again against the new Model.
            WorkoutModels?.Reset();
        }
    }
}
