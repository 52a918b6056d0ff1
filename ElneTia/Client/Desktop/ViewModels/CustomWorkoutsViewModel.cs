/*
 * Lists the user's custom workouts and offers to launch or download the workout creator. The
 * constructor watches the cache's loaded flag: once loaded, it builds a derived collection of the
 * filtered data keeping only custom workouts, swaps it into Items on the main thread and disposes
 * the previous one. While not loaded, Items falls back to the shared default list and IsLoading is
 * true. WorkoutCount follows Items.Count, and Select hands the chosen workout to the tab
 * navigation.
 */
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using System;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class CustomWorkoutsViewModel : ViewModel<object>, IWorkoutsViewModel
    {
        /// <summary>
        /// The derived collection currently shown, kept so it can be disposed when a newer one
        /// replaces it.
        /// </summary>
        private ReactiveUI.IReactiveDerivedList<ElneTia.Client.Desktop.Models.WorkoutModel> _derivedList;
        private ElneTia.Interfaces.IAppLauncher _appLauncher;
        private bool _isLoading;
        private bool _isWorkoutCreatorInstalled;
        private ElneTia.Client.Desktop.Navigation.IWorkoutsTabNavigation<CustomWorkoutsViewModel> _navigation;
        private readonly ReactiveUI.ObservableAsPropertyHelper<int> _workoutCount;
        private ReactiveUI.IReadOnlyReactiveList<ElneTia.Client.Desktop.Models.WorkoutModel> _items;

        public CustomWorkoutsViewModel(ElneTia.Interfaces.IAccessor accessor, ElneTia.Client.Interfaces.IFilteredModelCache<ElneTia.Client.Desktop.Models.WorkoutModel, ElneTia.Client.Desktop.Models.WorkoutFilterModel> modelCache) : base(accessor)
        {
            _isLoading = true;
            // Items starts as the shared default list, so bindings never see null before the cache
            // reports loaded.
            _items = WorkoutsViewModel.DefaultItems;

            // Guard
            if (modelCache == null) throw new ArgumentNullException(nameof(modelCache));

            // The initial installation check passes false; DoCreateWorkout checks again with true
            // before acting.
            IsWorkoutCreatorInstalled = AppLauncher.IsWorkoutCreatorInstalled(false);

            // WhenAnyValue follows the Items.Count path, so the count is recomputed when Items is
            // replaced.
            _workoutCount = ReactiveUI.OAPHCreationHelperMixin.ToProperty(ReactiveUI.WhenAnyMixin.WhenAnyValue(this, vm => vm.Items.Count), this, vm => vm.WorkoutCount).RegisterWith(this);
            CreateWorkout = ReactiveUI.ReactiveCommand.CreateFromTask(DoCreateWorkout);
            Select = DisablingCommand.CreateFromTask(DoSelect, null, 500);
            modelCache.IsLoaded
                .Select(loaded =>
                {
                    // A null list here stands for not loaded; the subscriber turns it into the
                    // default items and sets IsLoading to true.
                    if (!loaded) { return null; }

                    return modelCache.FilteredData.CreateDerivedCollection(m => m, m => m.IsCustom);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(list =>
                {
                    // The Items setter substitutes the default list for null, while IsLoading
                    // still sees the raw null.
                    Items = list;
                    IsLoading = list == null;

                    // Clean up previous list
                    _derivedList?.Dispose();
                    // Assigned only after the old list is disposed, so the field holds either the
                    // list now shown in Items or null.
                    _derivedList = list;
                }).RegisterWith(this);
        }

        public ElneTia.Interfaces.IAppLauncher AppLauncher => _appLauncher ?? (_appLauncher = this.GetDependency<ElneTia.Interfaces.IAppLauncher>());

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, bool> CreateWorkout { get; }

        public string DownloadWorkoutCreatorText => "Download Workout Creator";

        public bool IsAllWorkoutListViewModel { get; }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public bool IsWorkoutCreatorInstalled
        {
            get => _isWorkoutCreatorInstalled;
            private set => this.RaiseAndSetIfChanged(ref _isWorkoutCreatorInstalled, value);
        }

        public string LaunchWorkoutCreatorText => "Create Workout";

        public ElneTia.Client.Desktop.Navigation.IWorkoutsTabNavigation<CustomWorkoutsViewModel> Navigation => _navigation ?? (_navigation = this.GetDependency<ElneTia.Client.Desktop.Navigation.IWorkoutsTabNavigation<CustomWorkoutsViewModel>>());

        public ReactiveUI.ReactiveCommand<object, System.Reactive.Unit> Select { get; }

        public string Title => "Custom";

        public int WorkoutCount => _workoutCount.Value;

        public ReactiveUI.IReadOnlyReactiveList<ElneTia.Client.Desktop.Models.WorkoutModel> Items
        {
            get => _items;
            private set => this.RaiseAndSetIfChanged(ref _items, value ?? WorkoutsViewModel.DefaultItems);
        }

        private Task<bool> DoCreateWorkout()
        {
            // Installation is queried again on each create, which also refreshes the flag that
            // bindings show.
            IsWorkoutCreatorInstalled = AppLauncher.IsWorkoutCreatorInstalled(true);

            if (IsWorkoutCreatorInstalled)
            {
                AppLauncher.LaunchWorkoutCreator();
            }
            else
            {
                // Without the creator, the download page is opened through the URL service
                // instead.
                this.GetDependency<ElneTia.Client.Interfaces.IUrlService>().Open("http://downloads.example/software/workoutcreator.air");
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Casts the command parameter to WorkoutModel, so any other object type throws
        /// InvalidCastException.
        /// </summary>
        private Task DoSelect(object obj) => this.Navigation.SelectWorkout(this, (WorkoutModel)obj);
    }
}
