/*
 * Base for calendar screens. It derives a synchronizing flag from the sync service's State, a
 * progress text from its SyncProgress stream, and a combined status text that is recomputed when
 * either changes. Refresh starts a calendar sync and is enabled only while no workout-related sync
 * runs. The add-event and view-online commands log the action and then open the matching calendar
 * page for the member.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public abstract class CalendarViewModel : ViewModel<object>, ITitled
    {
        private readonly ObservableAsPropertyHelper<bool> _isSynchronizing;
        private readonly ObservableAsPropertyHelper<string> _syncProgress;
        private readonly ObservableAsPropertyHelper<string> _syncStatus;
        
        protected CalendarViewModel(IAccessor accessor, ISynchronizationService synchronizationService, IUrlService urlService) : base(accessor)
        {
            SynchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            UrlService = urlService ?? throw new ArgumentNullException(nameof(urlService));

            // State changes are mapped to the flag on the UI thread, and the flag starts as false.
            _isSynchronizing = SynchronizationService
                .ObservableForProperty(s => s.State)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => IsWorkoutSyncState(x.GetValue()))
                .ToProperty(this, vm => vm.IsSynchronizing, false, false)
                .RegisterWith(this);

            // Each emission is a state and progress pair. Only workout-related states pass, and
            // repeated texts are suppressed before the value reaches the UI thread.
            _syncProgress = SynchronizationService.WhenAnyObservable(s => s.SyncProgress)
                .Where(t => IsWorkoutSyncState(t.Item1))
                .Select(t => GetSyncProgress(t.Item1, t.Item2))
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.SyncProgress)
                .RegisterWith(this);

            _syncStatus = this.WhenAny(vm => vm.IsSynchronizing, vm => vm.SyncProgress, (isSynchronizing, syncProgress) => GetSyncStatus())
                .ToProperty(this, vm => vm.SyncStatus)
                .RegisterWith(this);

            // The sync is started without being awaited, so the command completes at once. The
            // command's enabled state follows the negated IsSynchronizing.
            RefreshCommand = ReactiveCommand.CreateFromTask(token =>
                {
                    SynchronizationService.SyncCalendarItems();
                    return System.Threading.Tasks.Task.FromResult(System.Reactive.Unit.Default);
                },
                this
                    .WhenAnyValue(vm => vm.IsSynchronizing)
                    .Select(x => !x)
            );

            AddEventCommand = ReactiveCommand.Create(AddEvent);

            ViewOnlineCommand = ReactiveCommand.Create(ViewOnline);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddEventCommand { get; }

        public bool IsSynchronizing => _isSynchronizing.Value;

        public System.Windows.Input.ICommand RefreshCommand { get; }

        protected ISynchronizationService SynchronizationService { get; }

        public string SyncProgress => _syncProgress.Value;

        public string SyncStatus => _syncStatus.Value;

        public string Title => "Calendar";

        protected IUrlService UrlService { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ViewOnlineCommand { get; }

        public abstract bool IsLoading { get; }

        private static bool IsWorkoutSyncState(SynchronizingState state)
        {
            // The state is a flag set, so the result is true when any of these six flags is
            // present.
            return (state & (SynchronizingState.DownloadingWorkouts | SynchronizingState.DownloadingDetails | SynchronizingState.DetectingPowers
                | SynchronizingState.DownloadingCalendar | SynchronizingState.DownloadingAnnotations | SynchronizingState.UpdatingCalendar)) > 0;
        }

        private string GetSyncProgress(SynchronizingState state, ProgressInfo info)
        {
            double? pct = null;
            // Only a fraction strictly between 0 and 1 gets a percentage; 0 or 1 falls back to the
            // plain text. Each phase maps into its own band, and the first matching flag wins. For
            // example, DownloadingDetails at 0.6 gives 0.66 + 0.198 = 0.858, which shows as
            // "Pulling Workouts... 86 %" under the invariant format.
            if (info.Percentage > 0 && info.Percentage < 1)
            {
                if ((state & SynchronizingState.DownloadingWorkouts) > 0)
                    pct = 0.33 * info.Percentage;
                else if ((state & SynchronizingState.DownloadingDetails) > 0)
                    pct = 0.66 + 0.33 * info.Percentage;
                else if ((state & SynchronizingState.DetectingPowers) > 0)
                    pct = 0.99 + 0.33 * info.Percentage;
            }

            return pct == null
                    ? GetSyncText()
                    : string.Format("{0} {1}", GetSyncText(), pct.Value.ToString("P0", CultureInfo.InvariantCulture)).Trim();
        }

        private string GetSyncText()
        {
            return "Pulling Workouts...";
        }

        private string GetSyncStatus()
        {
            // While synchronizing, the latest progress text is shown; otherwise the plain sync
            // text is shown.
            return IsSynchronizing ? SyncProgress : GetSyncText();
        }

        private void AddEvent()
        {
            TrackingLastFileLogger.Log("Opening Calendar online - Add Event", GetType().Name, false);
            UrlService.OpenCalendarAddEvent(Member);
        }

        private void ViewOnline()
        {
            TrackingLastFileLogger.Log("Opening Calendar online", GetType().Name, false);
            UrlService.OpenCalendar(Member);
        }
    }
}
