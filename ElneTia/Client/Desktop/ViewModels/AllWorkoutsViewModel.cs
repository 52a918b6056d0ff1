/*
 * Lists every workout from a filtered model cache for the "All" tab. Until the cache reports it is
 * loaded, the list shows the default items and IsLoading stays true. A count property follows the
 * list's Count. The Select command passes the chosen workout to the tab navigation, which is
 * resolved lazily.
 */
using ElneTia.Client.Desktop.Models;
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class AllWorkoutsViewModel : ViewModel<object>, IWorkoutsViewModel
    {
        private bool _isLoading;
        private Navigation.WorkoutsTabNavigation<AllWorkoutsViewModel> _navigation;

        private readonly ObservableAsPropertyHelper<int> _workoutCount;
        private IReadOnlyReactiveList<WorkoutModel> _items;

        public AllWorkoutsViewModel(IAccessor accessor,
            IFilteredModelCache<WorkoutModel, WorkoutFilterModel> modelCache) : base(accessor)
        {
            _isLoading = true;
            IsAllWorkoutListViewModel = true;

            // Items starts as the shared default list, so bindings and the count observable never
            // see null before the cache loads.
            _items = WorkoutsViewModel.DefaultItems;

            if (modelCache == null)
                throw new ArgumentNullException(nameof(modelCache));

            EmptyViewModel = accessor.Get<EmptyWorkoutsViewModel>();

            // This follows Items.Count through each replacement of Items, so WorkoutCount updates
            // both when the list is swapped and when its size changes.
            _workoutCount = this.WhenAnyValue(vm => vm.Items.Count)
                .ToProperty(this, vm => vm.WorkoutCount)
                .RegisterWith(this);

            Select = DisablingCommand.CreateFromTask((Func<object, System.Threading.Tasks.Task>)DoSelect);

            // A true IsLoaded publishes the cache's filtered data. A false one publishes null,
            // which the Items setter turns back into the defaults while IsLoading becomes true.
            // Updates are marshalled to the UI thread.
            modelCache.IsLoaded
                .Select(loaded => loaded ? modelCache.FilteredData : null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(list =>
                {
                    Items = list;
                    IsLoading = list == null;
                })
                .RegisterWith(this);
        }

        public EmptyWorkoutsViewModel EmptyViewModel { get; }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public Navigation.WorkoutsTabNavigation<AllWorkoutsViewModel> Navigation
            => _navigation ?? (_navigation = GetDependency<Navigation.WorkoutsTabNavigation<AllWorkoutsViewModel>>());

        public ReactiveCommand<object, System.Reactive.Unit> Select { get; }

        public string Title => "All";

        public int WorkoutCount => _workoutCount.Value;

        public bool IsAllWorkoutListViewModel { get; }

        public IReadOnlyReactiveList<WorkoutModel> Items
        {
            get => _items;
            // Null is replaced by the default list, so Items is never null.
            private set => this.RaiseAndSetIfChanged(ref _items, value ?? WorkoutsViewModel.DefaultItems);
        }

        public override void Dispose()
        {
            base.Dispose();

            EmptyViewModel.Dispose();
        }

        private System.Threading.Tasks.Task DoSelect(object obj)
        {
            // The command parameter must be a WorkoutModel for this cast.
            return Navigation.SelectWorkout(this, (WorkoutModel)obj);
        }
    }
}
