/*
 * Turns the synchronization service's state and progress stream into a busy flag, a progress text
 * and a refresh command for a workouts screen, and shows the workout count of whichever child view
 * model the filters currently select. State changes drive IsSynchronizing; progress tuples for
 * workout phases become a weighted overall percentage; SyncStatus is recomputed whenever either
 * changes. UpdateSelectedTab saves the chosen tab on the member and then swaps the selected child
 * view model, which in turn moves Count. The child view models come from GetDependency in the
 * constructor and are disposed along with this one.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Desktop.Models;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WorkoutsViewModel : ViewModel<object>, ITitled
    {
        private readonly ISynchronizationService _synchronizationService;

        private readonly ObservableAsPropertyHelper<int> _count;
        private readonly ObservableAsPropertyHelper<string> _countFormatted;
        private readonly ObservableAsPropertyHelper<bool> _isSynchronizing;
        private readonly ObservableAsPropertyHelper<string> _syncProgress;
        private readonly ObservableAsPropertyHelper<string> _syncStatus;

        public int Count => _count.Value;
        public string CountFormatted => _countFormatted.Value;
        public bool IsSynchronizing => _isSynchronizing.Value;
        public string SyncProgress => _syncProgress.Value;
        public string SyncStatus => _syncStatus.Value;

        private int _tabIndex;
        public int TabIndex { get => _tabIndex; set => this.RaiseAndSetIfChanged(ref _tabIndex, value); }

        /// <summary>
        /// One static empty list, shared by every instance.
        /// </summary>
        public static IReadOnlyReactiveList<WorkoutModel> DefaultItems { get; } = new ReactiveList<WorkoutModel>();

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
        public FiltersViewModel FiltersViewModel { get; }
        public AllWorkoutsViewModel AllWorkoutsViewModel { get; set; }
        public FavoriteWorkoutsViewModel FavoriteWorkoutsViewModel { get; set; }
        public TeamWorkoutsViewModel TeamWorkoutsViewModel { get; set; }
        public CustomWorkoutsViewModel CustomWorkoutsViewModel { get; set; }

        public string Title => "Workouts";

        public WorkoutsViewModel(IAccessor accessor, ISynchronizationService synchronizationService) : base(accessor)
        {
            _synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));

            AllWorkoutsViewModel = GetDependency<AllWorkoutsViewModel>();
            FavoriteWorkoutsViewModel = GetDependency<FavoriteWorkoutsViewModel>();
            TeamWorkoutsViewModel = GetDependency<TeamWorkoutsViewModel>();
            CustomWorkoutsViewModel = GetDependency<CustomWorkoutsViewModel>();
            FiltersViewModel = GetDependency<FiltersViewModel>();

            // ObservableForProperty skips the current value, so IsSynchronizing stays false until
            // State first changes; after that it is true while State carries any UpdatingWorkouts
            // bit.
            _isSynchronizing = _synchronizationService.ObservableForProperty(s => s.State)
                                                      .ObserveOn(RxApp.MainThreadScheduler)
                                                      .Select(x => IsWorkoutSyncState(x.GetValue()))
                                                      .ToProperty(this, vm => vm.IsSynchronizing)
                                                      .RegisterWith(this);

            // Non-workout phases are filtered out before formatting, and DistinctUntilChanged
            // drops repeated strings, so whole-percent rounding keeps many raw progress ticks from
            // reaching the UI.
            _syncProgress = _synchronizationService.WhenAnyObservable(s => s.SyncProgress)
                                                   .Where(t => IsWorkoutSyncState(t.Item1))
                                                   .Select(t => GetSyncProgress(t.Item1, t.Item2))
                                                   .DistinctUntilChanged()
                                                   .ObserveOn(RxApp.MainThreadScheduler)
                                                   .ToProperty(this, vm => vm.SyncProgress)
                                                   .RegisterWith(this);

            // The lambda ignores its arguments and calls GetSyncStatus, which reads both
            // properties after their change has already been applied.
            _syncStatus = this.WhenAny(vm => vm.IsSynchronizing, vm => vm.SyncProgress,
                                              (isSynchronizing, syncProgress) => GetSyncStatus())
                              .ToProperty(this, vm => vm.SyncStatus)
                              .RegisterWith(this);

            // SyncWorkouts is called without being awaited, so the command completes at once;
            // re-entry is instead blocked by the can-execute stream, which is false while
            // IsSynchronizing is true.
            RefreshCommand = ReactiveCommand.CreateFromTask(token =>
            {
                _synchronizationService.SyncWorkouts();
                return Task.FromResult(Unit.Default);
            },
            this.WhenAny(vm => vm.IsSynchronizing, x => !x.GetValue()));

            // The property chain is re-evaluated both when SelectedViewModel is replaced and when
            // the selected view model's WorkoutCount changes.
            _count = this.WhenAnyValue(vm => vm.FiltersViewModel.SelectedViewModel.WorkoutCount)
                         .ToProperty(this, vm => vm.Count)
                         .RegisterWith(this);

            _countFormatted = this.WhenAny(vm => vm.Count, count => $"{count.Value}")
                                  .ToProperty(this, vm => vm.CountFormatted)
                                  .RegisterWith(this);
        }

        /// <summary>
        /// True when the state shares at least one bit with the UpdatingWorkouts mask.
        /// </summary>
        private static bool IsWorkoutSyncState(SynchronizingState state) =>
            (state & SynchronizingState.UpdatingWorkouts) > 0;

        /// <summary>
        /// Each phase maps its own Percentage into a fixed band of the whole: download 0 to 30%,
        /// decompress 30 to 40%, deserialize 40 to 50%, files 50 to 70%, images 70 to 75%, videos
        /// 75 to 90%, database 90 to 100%. The first matching flag in this order wins if several
        /// are set. Example: DownloadingWorkoutFiles with Percentage 0.5 gives 0.5 + 0.2 * 0.5 =
        /// 0.6, shown as "Pulling Workouts... 60%".
        /// </summary>
        private string GetSyncProgress(SynchronizingState state, ProgressInfo info)
        {
            double progress = 0.0;
            if ((state & SynchronizingState.DownloadingWorkouts) > 0)
                progress = 0.3 * info.Percentage;
            else if ((state & SynchronizingState.DecompressingWorkouts) > 0)
                progress = 0.3 + 0.1 * info.Percentage;
            else if ((state & SynchronizingState.DeserializingWorkouts) > 0)
                progress = 0.4 + 0.1 * info.Percentage;
            else if ((state & SynchronizingState.DownloadingWorkoutFiles) > 0)
                progress = 0.5 + 0.2 * info.Percentage;
            else if ((state & SynchronizingState.DownloadingWorkoutImages) > 0)
                progress = 0.7 + 0.05 * info.Percentage;
            else if ((state & SynchronizingState.DownloadingWorkoutVideos) > 0)
                progress = 0.75 + 0.15 * info.Percentage;
            else if ((state & SynchronizingState.UpdatingDatabase) > 0)
                progress = 0.9 + 0.1 * info.Percentage;

            // A progress of exactly zero, whether from no matching phase or from the start of the
            // download phase, shows the text without a number.
            if (progress > 0.0)
                return $"Pulling Workouts... {progress:P0}".Trim();
            return "Pulling Workouts... ";
        }

        /// <summary>
        /// When not synchronizing, the last progress text is ignored and the plain label is shown.
        /// </summary>
        private string GetSyncStatus() => IsSynchronizing ? SyncProgress : "Pulling Workouts...";

        /// <summary>
        /// A blank or whitespace tab name is rejected with ArgumentNullException, like a null one.
        /// The tab is saved and committed on the member before SelectedViewModel is switched, and
        /// that switch re-drives Count.
        /// </summary>
        public void UpdateSelectedTab(string selectedTab, IWorkoutsViewModel selectedViewModel)
        {
            if (string.IsNullOrWhiteSpace(selectedTab))
                throw new ArgumentNullException(nameof(selectedTab));

            if (selectedViewModel == null)
                throw new ArgumentNullException(nameof(selectedViewModel));

            Member.SelectedWorkoutTab = selectedTab;
            UnitOfWork.Save(Member);
            UnitOfWork.Commit();
            FiltersViewModel.SelectedViewModel = selectedViewModel;
        }

        /// <summary>
        /// Disposes the base first, then the five child view models obtained in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            FiltersViewModel.Dispose();
            AllWorkoutsViewModel.Dispose();
            FavoriteWorkoutsViewModel.Dispose();
            TeamWorkoutsViewModel.Dispose();
            CustomWorkoutsViewModel.Dispose();
        }

        /// <summary>
        /// Selects the first tab; the setter raises a change notification only if the index
        /// differs.
        /// </summary>
        public void ShowMyPlanTab() => TabIndex = 0;
    }
}
