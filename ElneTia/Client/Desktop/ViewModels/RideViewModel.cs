/*
 * Drives the ride screen. It turns the workout player's observable streams into bindable read-only
 * properties and derives display state from them: Running, Paused or Stopped, the ramp-test
 * overlays and the pedal-to-play text. It also exposes commands that start, pause, extend, rewind,
 * end or quit a workout. The constructor wires its pipelines once, along paths that start at
 * Model, so they follow whichever model and player are current. OnModelChanged then hands the new
 * player to the child view models, copies the trainer settings and installs the PermitStart gate,
 * which asks about a missing power device before a start. Quitting waits for the player's complete
 * or discard task, then closes, logs out or passes app closing to the shell according to the
 * AppState.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Plots;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Shared.Services.TrackedActions;
using ElneTia.Extensions;
using ElneTia.Utilities;
using ReactiveUI;
using IDispatcherService = ElneTia.Client.Interfaces.IDispatcherService;

namespace ElneTia.Client.Desktop.ViewModels
{
    public partial class RideViewModel : ViewModel<RideModel>
    {
        private IIntervalData _currentInterval;
        /// <summary>
        /// Set only while SetTrainerProperties copies the model's trainer mode into the level
        /// properties. The pipeline that writes those properties back to the model checks it and
        /// ignores that echo.
        /// </summary>
        private bool _trainerModeUpdating;
        /// <summary>
        /// Holds subscriptions tied to the current Model. OnModelChanged purges it before
        /// subscribing to the next player, and Dispose releases it.
        /// </summary>
        private readonly LifetimeManager _modelSubscriptions = new LifetimeManager();
        /// <summary>
        /// Purged together with _modelSubscriptions on each model change and disposed with the view
        /// model.
        /// </summary>
        private readonly LifetimeManager _plotModelSubscriptions = new LifetimeManager();

        /// <summary>
        /// Resolved through GetDependency rather than injected. Its FocusedArea decides whether the
        /// ride shell's shortcuts fire; see AcceptKeyboardShortcuts.
        /// </summary>
        private readonly IKeyboardShortcutHandler _keyboardShortcutHandler;
        private readonly IDispatcherService _dispatcherService;
        private readonly IFtpRecommendationService _ftpRecommendationService;
        private readonly IActionTracker _actionTracker;

        public RideViewModel(
            IAccessor accessor,
            IDispatcherService dispatcherService,
            IFtpRecommendationService ftpRecommendationService,
            IActionTracker actionTracker)
            : base(accessor)
        {
            // The dispatcher and recommendation services are checked here and the action tracker
            // inline below. Each throws ArgumentNullException before any pipeline in this
            // constructor is built.
            if (dispatcherService == null)
            {
                throw new ArgumentNullException(nameof(dispatcherService));
            }

            if (ftpRecommendationService == null)
            {
                throw new ArgumentNullException(nameof(ftpRecommendationService));
            }

            _dispatcherService = dispatcherService;
            _ftpRecommendationService = ftpRecommendationService;
            _actionTracker = actionTracker ?? throw new ArgumentNullException(nameof(actionTracker));
            // GetDependency belongs to the base view model, which was already built from accessor,
            // so it works here.
            _keyboardShortcutHandler = GetDependency<IKeyboardShortcutHandler>();

            // Each Bind call pairs a player observable with a read-only property and its out
            // helper field. Because the path starts at vm.Model, the values follow a replaced
            // model or player.
            this.Bind(vm => vm.Model.Player.CurrentCadenceUpdated, vm => vm.CurrentCadence, out _currentCadence);
            this.Bind(vm => vm.Model.Player.CurrentHeartRateUpdated, vm => vm.CurrentHeartRate, out _currentHeartRate);
            this.Bind(vm => vm.Model.Player.CurrentSmoothedPowerUpdated, vm => vm.CurrentPower, out _currentPower);
            this.Bind(vm => vm.Model.Player.IntervalTimeUpdated, vm => vm.IntervalTimeRemaining,
                out _intervalTimeRemaining);
            this.Bind(vm => vm.Model.Player.IntensityUpdated, vm => vm.Intensity, out _intensity);
            this.Bind(vm => vm.Model.Player.IsCountingDownUpdated, vm => vm.IsCountingDown, out _isCountingDown);
            this.Bind(vm => vm.Model.Player.IsRunningUpdated, vm => vm.IsRunning, out _isRunning);
            this.Bind(vm => vm.Model.Player.TargetPowerUpdated, vm => vm.CurrentTargetPower,
                out _currentTargetPower);
            // Total time arrives as a count and is read as seconds. For example, 125 becomes
            // 00:02:05, which TotalTimeFormatted later renders with LongFormat.
            this.Bind(vm => vm.Model.Player.TotalTimeUpdated, ticks => TimeSpan.FromSeconds(ticks),
                vm => vm.TotalTime, out _totalTime);
            // Completion is whatever WorkoutCompleted emits being non-null. Any non-null emission
            // marks the ride completed, and a null one clears it.
            this.Bind(vm => vm.Model.Player.WorkoutCompleted, x => x != null,
                vm => vm.IsCompleted, out _isCompleted);
            this.Bind(vm => vm.Model.Player.WorkoutDataUpdated, vm => vm.CurrentWorkoutData,
                out _currentWorkoutData);

            // The nullable live metrics show MetricPlaceholders.Default while no sensor value is
            // present, otherwise the number as text. Heart rate and power below follow the same
            // rule.
            this.WhenAny(vm => vm.CurrentCadence,
                c => c.Value == null ? MetricPlaceholders.Default : c.Value.ToString())
                .ToProperty(this, vm => vm.CurrentCadenceFormatted, out _currentCadenceFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.CurrentHeartRate,
                    r => r.Value == null ? MetricPlaceholders.Default : r.Value.ToString())
                .ToProperty(this, vm => vm.CurrentHeartRateFormatted, out _currentHeartRateFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.CurrentPower,
                    p => p.Value == null ? MetricPlaceholders.Default : p.Value.ToString())
                .ToProperty(this, vm => vm.CurrentPowerFormatted, out _currentPowerFormatted)
                .RegisterWith(this);

            // Target power is a plain int, so it has no placeholder case and always shows a
            // number.
            this.WhenAny(vm => vm.CurrentTargetPower, p => p.Value.ToString())
                .ToProperty(this, vm => vm.CurrentTargetPowerFormatted,
                    out _currentTargetPowerFormatted)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.IntervalTimeRemaining, t => t.ShortFormat())
                .ToProperty(this, vm => vm.IntervalTimeRemainingFormatted, out _intervalTimeRemainingFormatted)
                .RegisterWith(this);

            // A countdown counts as Running, so the pause state shows during the countdown too.
            // Otherwise a started player means Paused and anything else means Stopped. IsStarted
            // is read directly rather than observed, so it only takes effect when one of the two
            // watched flags changes.
            this.WhenAnyValue(vm => vm.IsCountingDown, vm => vm.IsRunning,
                    (isCountingDown, isRunning) =>
                    {
                        if (isCountingDown || isRunning)
                        {
                            return PlayerState.Running;
                        }

                        if (Model?.Player.IsStarted ?? false)
                        {
                            return PlayerState.Paused;
                        }

                        return PlayerState.Stopped;
                    })
                .ToProperty(this, vm => vm.State, out _state, PlayerState.Stopped)
                .RegisterWith(this);

            // A Stopped player with elapsed time, for example TotalTime 00:03:00, is treated like
            // a pause. Only Stopped at zero time counts as truly stopped in the next pipeline.
            this.WhenAnyValue(vm => vm.State, vm => vm.TotalTime,
                    (state, totalTime) => state == PlayerState.Paused || (state == PlayerState.Stopped && totalTime > TimeSpan.Zero))
                .ToProperty(this, vm => vm.IsVirtuallyPaused, out _isVirtuallyPaused);

            this.WhenAnyValue(vm => vm.State, vm => vm.IsVirtuallyPaused,
                    (state, isVirtuallyPaused) =>
                    {
                        return state == PlayerState.Stopped && !isVirtuallyPaused;
                    })
                .ToProperty(this, vm => vm.IsTrulyStopped, out _isTrulyStopped);

            this.WhenAnyValue(vm => vm.Model.IsRampTest)
                .ToProperty(this, vm => vm.IsRampTest, out _isRampTest);

            // Intensity may change only outside a ramp test. The Up and Down shortcuts apply the
            // same guard through IsRampTest.
            this.WhenAnyValue(vm => vm.IsRampTest, (isRampTest) => !isRampTest)
                .ToProperty(this, vm => vm.IsChangingIntensityAllowed, out _isChangingIntensityAllowed);

            this.WhenAnyValue(vm => vm.Model.IsInRampTestCooldown)
                .ToProperty(this, vm => vm.IsInRampTestCooldown, out _isInRampTestCooldown);

            this.WhenAnyValue(vm => vm.Model.IsRampTestMainEffortFinished)
                .ToProperty(this, vm => vm.IsRampTestMainEffortFinished, out _isRampTestMainEffortFinished);

            // True in the gap after the ramp test's main effort is marked finished and before
            // StartCooldown sets the cooldown flag.
            this.WhenAnyValue(vm => vm.IsInRampTestCooldown, vm => vm.IsRampTestMainEffortFinished,
                    (cooldown, effortFinished) => effortFinished && !cooldown)
                .ToProperty(this, vm => vm.IsBetweenRampTestMainEffortAndCooldown, out _isBetweenRampTestMainEffortAndCooldown);

            // Only "Pedal to Resume" needs both flags to be false. A ramp test waiting for its
            // cooldown and a ride with no elapsed time both show "Pedal to Start".
            this.WhenAnyValue(vm => vm.IsTrulyStopped, vm => vm.IsBetweenRampTestMainEffortAndCooldown,
                    (isTrulyStopped, isWaitingToStartCooldown) =>
                        isWaitingToStartCooldown
                            ? "Pedal to Start"
                            : isTrulyStopped
                                ? "Pedal to Start"
                                : "Pedal to Resume")
                .ToProperty(this, vm => vm.PedalToPlayLabelText, out _pedalToPlayLabelText);

            // The cooldown overlay shows once the main effort is finished, while cooldown has not
            // begun and the ride is paused or stopped with time on the clock. In that state
            // PlayPause starts the cooldown.
            this.WhenAnyValue(vm => vm.Model.IsRampTestMainEffortFinished, vm => vm.Model.IsInRampTestCooldown, vm => vm.IsVirtuallyPaused,
                    (isEffortFinished, isInCooldown, isVirtuallyPaused) => isEffortFinished && !isInCooldown && isVirtuallyPaused)
                .ToProperty(this, vm => vm.IsRampTestCooldownOverlayVisible, out _isRampTestCooldownOverlayVisible);

            // IsStarted and IsStarting are read straight from the player, so they only count when
            // one of the four watched values changes. IsRunning is in the list only to trigger a
            // fresh check.
            this.WhenAnyValue(vm => vm.IsRunning, vm => vm.Model.IsRampTest, vm => vm.Model.IsRampTestMainEffortFinished, vm => vm.IsTrulyStopped,
                    (isRunning, isRampTest, isEffortFinished, isTrulyStopped) => isRampTest && !Model.Player.IsStarted && !Model.Player.IsStarting && !isEffortFinished && isTrulyStopped)
                .ToProperty(this, vm => vm.IsRampTestWelcomeOverlayVisible, out _isRampTestWelcomeOverlayVisible);

            // Shows while a ramp test whose main effort is not yet marked finished is virtually
            // paused. FinishRampTest is the path that sets that flag.
            this.WhenAnyValue(vm => vm.Model.IsRampTest, vm => vm.Model.IsRampTestMainEffortFinished, vm => vm.IsVirtuallyPaused,
                    (isRampTest, isEffortFinished, isVirtuallyPaused) => isRampTest && !isEffortFinished && isVirtuallyPaused)
                .ToProperty(this, vm => vm.IsRampTestCompleteOverlayVisible, out _isRampTestCompleteOverlayVisible);

            // The three ramp-test overlays merge into one visibility flag, which the ordinary
            // play/pause overlay yields to.
            this.WhenAnyValue(
                    vm => vm.IsRampTestCooldownOverlayVisible,
                    vm => vm.IsRampTestCompleteOverlayVisible,
                    vm => vm.IsRampTestWelcomeOverlayVisible,
                    (x, y, z) => x || y || z)
                .ToProperty(this, vm => vm.IsRampTestOverlayVisible, out _isRampTestOverlayVisible);

            // State only takes Running, Paused or Stopped from the pipeline above, so this comes
            // down to no ramp-test overlay being visible.
            this.WhenAnyValue(vm => vm.IsRampTestOverlayVisible, vm => vm.State,
                    (isRampTestOverlayVisible, state)
                        => !isRampTestOverlayVisible && (PlayerState.Running == state || PlayerState.Paused == state || state == PlayerState.Stopped))
                .ToProperty(this, vm => vm.IsNonRampTestPlayPauseOverlayVisible, out _isNonRampTestPlayPauseOverlayVisible);

            this.WhenAnyValue(vm => vm.TotalTime, t => t.LongFormat())
                .ToProperty(this, vm => vm.TotalTimeFormatted, out _totalTimeFormatted)
                .RegisterWith(this);

            // The name is read by the view, so each change is moved to the UI thread before it
            // becomes the property value.
            this.WhenAnyValue(vm => vm.Model.Player.WorkoutName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.WorkoutName, out _workoutName)
                .RegisterWith(this);

            // The int target power is cast to ushort and starts at 0. SetTrainerMode uses this
            // value as the initial target when it builds a new ErgMode.
            this.WhenAnyObservable(vm => vm.Model.Player.TargetPowerUpdated)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(p => (ushort)p)
                .ToProperty(this, vm => vm.TargetPower, out _targetPower, (ushort) 0)
                .RegisterWith(this);

            // Half a second after the player reports a discard, navigation leaves the ride using
            // the shell's current AppState.
            this.WhenAnyObservable(vm => vm.Model.Player.WorkoutDiscarded)
                .Delay(TimeSpan.FromSeconds(.5))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { Navigation.DiscardAsync(this, ShellViewModel.AppState); });

            // Mode starts as Full until the model reports a value. Mode's setter writes to
            // Model.Mode, so this helper reflects the change back.
            this.WhenAny(vm => vm.Model.Mode, m => m.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.Mode, out _mode, RideViewMode.Full)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.Mode, x => x.Value == RideViewMode.Full)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsFullMode, out _isFullMode)
                .RegisterWith(this);

            // Every chart receives every data point. The second argument is true for the main
            // chart in any mode except Video, and true for the left and right charts only in Video
            // or Minimal mode. A chart that is null is skipped.
            this.WhenAnyObservable(vm => vm.Model.Player.WorkoutDataUpdated)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((data) =>
                {
                    PlotViewModel?.AddNextData(data, Mode != RideViewMode.Video);
                    PlotViewModelLeft?.AddNextData(data, Mode == RideViewMode.Video || Mode == RideViewMode.Minimal);
                    PlotViewModelRight?.AddNextData(data, Mode == RideViewMode.Video || Mode == RideViewMode.Minimal);
                })
                .RegisterWith(this);

            // The charts' position line follows the player's ticks, also when a jump moves them, and
            // Rewind is offered while the main chart can rewind.
            this.WhenAnyObservable(vm => vm.Model.Player.TotalTimeUpdated)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ticks =>
                {
                    PlotViewModel?.ChangeTime(ticks);
                    PlotViewModelLeft?.ChangeTime(ticks);
                    PlotViewModelRight?.ChangeTime(ticks);
                })
                .RegisterWith(this);

            // Copying into CanRewind lets the Rewind command watch a property of this view model
            // rather than the chart's chain.
            this.WhenAnyValue(vm => vm.PlotViewModel.CanRewind)
                .Subscribe(canRewind => CanRewind = canRewind)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.SupportedTrainerModes)
                .ToProperty(this, vm => vm.SupportedTrainerModes,
                    out _supportedTrainerModes)
                .RegisterWith(this);

            // Any change to the mode or to either level rebuilds the model's trainer mode through
            // SetTrainerMode. The guard drops changes made while SetTrainerProperties copies the
            // model in; without it each copy would write a fresh mode object back to the model.
            this.WhenAnyValue(vm => vm.CurrentTrainerMode, vm => vm.CurrentResistanceLevel,
                    vm => vm.CurrentStandardLevel,
                    (mode, resistance, standard) => new
                    {
                        Mode = mode,
                        ResistanceLevel = resistance,
                        StandardLevel = standard
                    })
                .Where(_ => !_trainerModeUpdating)
                .Subscribe(_ => SetTrainerMode())
                .RegisterWith(this);

            // This is the model-to-view direction: each new trainer mode on the model is copied
            // into the mode and level properties on the UI thread.
            this.WhenAnyValue(vm => vm.Model.CurrentTrainerMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SetTrainerProperties)
                .RegisterWith(this);

            // The workout is looked up in the cache by the player's WorkoutId. A workout that is
            // not cached gives null, and the chains through WorkoutModel below then have nothing
            // to follow.
            this.WhenAnyValue(vm => vm.Model.Player.WorkoutId)
                .Select(x => WorkoutModelCache.Data.FirstOrDefault(w => w.Workout.Id == x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.WorkoutModel, out _workoutModel)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.WorkoutModel.IsVideo)
                .ToProperty(this, vm => vm.IsVideo, out _isVideo)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.IsVideoAspectRatioWide)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsVideoAspectRatioWide, out _isVideoAspectRatioWide)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.WorkoutModel.MemberWorkoutModel.VideoPath)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.VideoPath, out _videoPath)
                .RegisterWith(this);

            // The volume is read from the member cache. The VideoVolume setter writes back to that
            // same cache entry, so a change comes back through this pipeline.
            this.WhenAnyValue(vm => vm.MemberModelCache.Current.VideoVolume)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.VideoVolume, out _videoVolume)
                .RegisterWith(this);

            // Pedal-to-play is recomputed when the member's permission changes and when the player
            // reports a new pedal-to-play option.
            this.WhenAnyValue(vm => vm.MemberModelCache.Current.IsCadenceTriggeringPermitted)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    SetCanPedalToPlay();
                });

            this.WhenAnyObservable(x => x.Model.Player.PedalToPlayOptionUpdated)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    SetCanPedalToPlay();
                });

            // Mode and WorkoutModel changes are merged into one trigger. In Video mode, a workout
            // with no chosen video file opens the change-video flow. The filter re-reads both
            // values when each trigger is delivered.
            this.WhenAnyValue(vm => vm.Mode).Select(_ => Unit.Default)
                .Merge(
                    this.WhenAnyValue(vm => vm.WorkoutModel).Select(_ => Unit.Default))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(_ => WorkoutModel != null && Mode == RideViewMode.Video &&
                            string.IsNullOrWhiteSpace(WorkoutModel?.MemberWorkoutModel?.VideoPath))
                .Subscribe(_ => { ChangeVideo.ExecuteCommand(); });

            // DistinctUntilChanged plus the true-only filter make navigation to completion run
            // once per false-to-true change of IsCompleted.
            this.WhenAnyValue(vm => vm.IsCompleted)
                .DistinctUntilChanged()
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { Navigation.CompleteAsync(this, ShellViewModel.AppState); });

            Calibrate = DisablingCommand.CreateFromTask(_ => Navigation.CalibrateAsync(this), null);
            // Close only echoes its argument as a bool, with null read as false. DoQuit executes
            // it with true, and any argument that is not a bool throws on the cast.
            Close = ReactiveCommand.CreateFromTask<object, bool>((isProgrammatic) => Task.FromResult((bool?)isProgrammatic ?? false));
            NavigateToDevices = DisablingCommand.CreateFromTask(_ => Navigation.NavigateToDevicesAsync(this), null, 1000);
            // Save and discard share DoQuit and differ only in the discard flag. The AppState
            // argument decides what follows the close.
            QuitSave = ReactiveCommand.CreateFromTask((AppState appState) => DoQuit(false, appState));
            QuitDiscard = ReactiveCommand.CreateFromTask((AppState appState) => DoQuit(true, appState));
            QuitCancel = ReactiveCommand.CreateFromTask(DoQuitCancel);
            ShowFtpValueRecommendation =
                ReactiveCommand.CreateFromTask<object>(o => Navigation.RecommendFtpValueAsync(this, (FtpRecommendationModel)o));
            ShowFtpIsInvalid =
                ReactiveCommand.CreateFromTask(o => Navigation.FtpIsInvalidAsync(this));
            ShowNoPowerWarning =
                DisablingCommand.CreateFromTask(o => Navigation.WarnNoPowerAsync(this, (NoPowerModel)o), null);
            // The data-loss warning expects the target tick as a boxed int and passes it on to
            // navigation.
            ShowDataLossWarning =
                DisablingCommand.CreateFromTask(targetTick => Navigation.WarnDataLossAsync(this, (int)targetTick), null);
            PersistStatsPanelHeight = ReactiveCommand.CreateFromTask(_ => DoPersistStatsPanelHeight());
            Rewind = ReactiveCommand.CreateFromTask(DoRewind, this.WhenAnyValue(vm => vm.CanRewind));
            NotifyDurationMismatch = ReactiveCommand.CreateFromTask<object>((d) => DoNotifyDurationMismatch((TimeSpan)d));

            OpenExtendIntervalOptionsCommand = ReactiveCommand.CreateFromTask(DoOpenExtendIntervalOptions);
            DismissExtendIntervalCommand = ReactiveCommand.CreateFromTask(DoDismissExtendInterval);
            ExtendIntervalCommand = ReactiveCommand.CreateFromTask((int val) => DoExtendCurrentInterval(val));
            UndoExtendIntervalCommand = ReactiveCommand.CreateFromTask(DoUndoExtendInterval);

            // Actions are blocked once completion has started or finished, whether the view model
            // or the player reports it.
            var canExecuteAction = this.WhenAnyValue(
                vm => vm.IsCompleted,
                vm => vm.Model.Player.IsCompleting,
                vm => vm.Model.Player.IsCompleted,
                (isCompleted, playerCompleting,
                    playerCompleted) => !(isCompleted || playerCompleting || playerCompleted));

            // In the gap between the main ramp effort and its cooldown, play starts the cooldown
            // instead of toggling.
            PlayPause = DisablingCommand.CreateFromTask(async (_) =>
            {
                if (Model.IsRampTestMainEffortFinished && !Model.IsInRampTestCooldown)
                {
                    await StartCooldown();
                }
                else
                {
                    await PlayPauseAsync();
                }
            }, canExecuteAction);

            // Changing the video is allowed only while the player is not Running and the ride is
            // not completed.
            var canExecuteVideoAction = this.WhenAnyValue(
                    vm => vm.State,
                    vm => vm.IsCompleted,
                    (state, isCompleted) => PlayerState.Running != state && !isCompleted);

            ChangeVideo = DisablingCommand.CreateFromTask(_ => DoChangeVideo(), canExecuteVideoAction);

            // Ending needs elapsed time and a player that is not Running and not completing or
            // completed. A ride that has not been started yet cannot be ended.
            var canExecuteResetAction = this.WhenAnyValue(
                vm => vm.State,
                vm => vm.TotalTime,
                vm => vm.IsCompleted,
                vm => vm.Model.Player.IsCompleting,
                vm => vm.Model.Player.IsCompleted,
                (state, totalTime, isCompleted, playerCompleting,
                    playerCompleted) =>
                    PlayerState.Running != state && totalTime > TimeSpan.Zero && !isCompleted && !playerCompleting &&
                    !playerCompleted);

            // The completion state is checked again when the command runs. An argument, when
            // given, must be an AppState and replaces the shell's state before navigation. The
            // command returns the state in effect either way.
            EndWorkout = DisablingCommand.CreateFromTask(async (o) =>
            {
                if (IsCompleted || Model.Player.IsCompleting || Model.Player.IsCompleted)
                {
                    return ShellViewModel.AppState;
                }

                if (o != null)
                {
                    ShellViewModel.AppState = (AppState)o;
                }
                await Navigation.EndWorkoutAsync(this, ShellViewModel.AppState);

                return ShellViewModel.AppState;
            }, canExecuteResetAction);

            FinishRampTest = DisablingCommand.CreateFromTask(async (_) =>
            {
                // stop pedalling so we can check things are safe to save the ftp before jumping the cooldown
                Model.Player.AllowStart = false;
                if (Model.Player.IsRunning)
                {
                    using (EnterExitLoggingUtil.LogEnterAndExit(this, "FinishRampTest - Model.Player.Pause()"))
                    {
                        Model.Player.Pause();
                    }
                }

                // The FTP is rejected unless at least 8 minutes have passed and the value passes
                // IsFtpValid. At 7:59 of total time, any calculated FTP is refused.
                var recommendedFtp = Model.Player.CalculateNewFtpFromCurrentEffort();
                if (TotalTime.TotalMinutes < 8 ||
                    !Calculations.IsFtpValid(recommendedFtp))
                {
                    Logger.WriteLine($"Ignoring ramp test calculated FTP {recommendedFtp} because it is invalid.",
                        GetType().Name, false);
                    await Navigation.FtpIsInvalidAsync(this);
                }
                else
                {
                    // The prompt returns the rider's choice and an optional edited FTP. When the
                    // rider accepts, Item2 overrides the calculated value.
                    Tuple<ProposeFtpChangeResult, int?> promptResult;
                    using (EnterExitLoggingUtil.LogEnterAndExit(this,
                        "FinishRampTest _ftpRecommendationService.ProposeFtpChangeAsync"))
                    {
                        promptResult =
                            await _ftpRecommendationService.ProposeFtpChangeAsync(Member.Ftp, recommendedFtp, true);
                    }

                    if (promptResult.Item1 == ProposeFtpChangeResult.DiscardWorkout)
                    {
                        using (EnterExitLoggingUtil.LogEnterAndExit(this, "FinishRampTest DiscardWorkout"))
                        {
                            await DoQuit(true, AppState.Normal);
                        }
                    }
                    else
                    {
                        // An accepted value is validated again because Item2 can differ from the
                        // calculated one. An invalid value ends the command here, before the
                        // cooldown is prepared.
                        if (promptResult.Item1 == ProposeFtpChangeResult.AcceptFtp)
                        {
                            using (EnterExitLoggingUtil.LogEnterAndExit(this, "FinishRampTest AcceptFtp"))
                            {
                                var newFtp = promptResult.Item2 ?? recommendedFtp;
                                if (!Calculations.IsFtpValid(newFtp))
                                {
                                    Logger.WriteLine($"Ignoring ramp test accepted FTP {newFtp} because it is invalid.",
                                        GetType().Name, false);
                                    await Navigation.FtpIsInvalidAsync(this);
                                    return;
                                }

                                await _ftpRecommendationService.SaveFtp(Member, newFtp);
                            }
                        }

                        // Reached for every choice other than discard, including declining the
                        // change. The player receives Member.Ftp as it stands after the optional
                        // save. Setting the finished flag switches the overlays to the cooldown
                        // prompt, and AllowStart is restored.
                        using (EnterExitLoggingUtil.LogEnterAndExit(this, "FinishRampTest PrepareForCooldown"))
                        {
                            Model.Player.PrepareForRampTestCooldown(Member.Ftp);
                            Model.IsRampTestMainEffortFinished = true;
                            Model.Player.AllowStart = true;
                        }
                    }
                }
            }, null);

            // Child view models come from the accessor here. OnModelChanged later gives them the
            // current model or player.
            this.DevicesViewModel = accessor.Get<RideDevicesViewModel>();
            this.LastIntervalSummaryViewModel = accessor.Get<RideLastIntervalSummaryViewModel>();
            this.PowerViewModel = accessor.Get<RidePowerViewModel>();
            this.TextViewModel = accessor.Get<RideTextViewModel>();

            // The pending panel height starts from the member's saved value.
            // DoPersistStatsPanelHeight saves RideStatsPanelHeight back.
            NewRideStatsPanelHeight = MemberModelCache.Current.RideStatsPanelHeight;
            SetupKeyboardShortcuts();
            // Setting this puts the handler's focus on the ride shell, so the shortcuts registered
            // just above start to fire.
            AcceptKeyboardShortcuts = true;
            // SetMode requests pass through ThrottleSubsequent with a 0.4 second window and are
            // applied to Mode on the UI thread.
            _modeSubject
                .ThrottleSubsequent(TimeSpan.FromSeconds(.4))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(m => { Mode = m; });

            // The player reports whether the current interval can be extended and whether the last
            // extension can be undone. Both drive the extend-interval UI below.
            this.WhenAnyObservable(vm => vm.Model.Player.CanExtendInterval)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(CanExtendIntervalUpdated)
                .RegisterWith(this);

            this.WhenAnyObservable(vm => vm.Model.Player.CanUndoExtendInterval)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(CanUndoExtendIntervalUpdated)
                .RegisterWith(this);
        }

        /// <summary>
        /// Stores the availability first. The button shows only while neither the options panel nor
        /// the undo bar is open. Losing availability hides both the button and the options. Gaining
        /// it refreshes the labels: in warmup the title reads "Extend Warmup Interval" and the
        /// button reads "Extend Warmup".
        /// </summary>
        private void CanExtendIntervalUpdated(bool canExtendInterval)
        {
            _canExtendInterval = canExtendInterval;
            if (!ShowExtendIntervalOptions && !ShowExtendIntervalUndo)
            {
                ShowExtendIntervalButton = _canExtendInterval;
            }

            if (!_canExtendInterval)
            {
                ShowExtendIntervalButton = false;
                ShowExtendIntervalOptions = false;
            }
            else
            {
                ExtendIntervalOptionsTitleText = $"Extend {(Model.Player.IsInWarmup ? "Warmup " : Model.Player.IsInCooldown ? "Cooldown " : "")}Interval";
                ExtendIntervalButtonText = $"Extend {(Model.Player.IsInWarmup ? "Warmup" : Model.Player.IsInCooldown ? "Cooldown" : "Interval")}";
            }
        }

        /// <summary>
        /// While undo is offered the button is hidden. When undo ends, the button returns to the
        /// last reported availability.
        /// </summary>
        private void CanUndoExtendIntervalUpdated(bool canUndo)
        {
            ShowExtendIntervalUndo = canUndo;
            if (canUndo)
            {
                ShowExtendIntervalButton = false;
            }
            else
            {
                ShowExtendIntervalButton = _canExtendInterval;
            }
        }

        /// <summary>
        /// Swaps the button for the options panel. The task is already complete, so the command
        /// finishes at once.
        /// </summary>
        private Task DoOpenExtendIntervalOptions()
        {
            ShowExtendIntervalButton = false;
            ShowExtendIntervalOptions = true;
            return Task.FromResult(0);
        }

        /// <summary>
        /// The tracked event is chosen from the player's phase before the undo is applied. Warmup
        /// is checked first, then cooldown, and anything else counts as an interval.
        /// </summary>
        private Task DoUndoExtendInterval()
        {
            if (Model?.Player?.IsInWarmup == true)
            {
                _actionTracker?.Track(new RideWarmupExtendedUndo());
            }
            else if (Model?.Player?.IsInCooldown == true)
            {
                _actionTracker?.Track(new RideCooldownExtendedUndo());
            }
            else
            {
                _actionTracker?.Track(new RideIntervalExtendedUndo());
            }

            Model?.Player?.UndoLastExtendInterval();
            return Task.FromResult(0);
        }

        /// <summary>
        /// The undo text is built before extending. For example, 1 gives "+1 Minute" and 5 gives
        /// "+5 Minutes", with " added to Cooldown " in cooldown. Minutes go to the player as
        /// seconds, so 5 becomes 300.
        /// </summary>
        private Task DoExtendCurrentInterval(int durationInMinutes)
        {
            ShowExtendIntervalOptions = false;

            ExtendIntervalUndoDurationText = $"+{durationInMinutes} Minute{(durationInMinutes > 1 ? "s" : "")}";
            ExtendIntervalUndoText = $" added to {(Model.Player.IsInWarmup ? "Warmup " : Model.Player.IsInCooldown ? "Cooldown " : "")}";

            this.Model.Player.ExtendCurrentInterval(durationInMinutes * 60);

            if (Model.Player?.IsInWarmup == true)
            {
                _actionTracker?.Track(new RideWarmupExtended(durationInMinutes.ToString()));
            }
            else if (Model.Player?.IsInCooldown == true)
            {
                _actionTracker?.Track(new RideCooldownExtended(durationInMinutes.ToString()));
            }
            else
            {
                _actionTracker?.Track(new RideIntervalExtended(durationInMinutes.ToString()));
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Closing the options panel brings the button back only if extending is still available.
        /// </summary>
        private Task DoDismissExtendInterval()
        {
            ShowExtendIntervalOptions = false;
            ShowExtendIntervalButton = _canExtendInterval;
            return Task.FromResult(0);
        }

        /// <summary>
        /// The cooldown flag is set before toggling, which clears the between-effort-and-cooldown
        /// state and its overlay. The ride is virtually paused here, not Running, so PlayPauseAsync
        /// starts the player.
        /// </summary>
        private async Task StartCooldown()
        {
            Model.IsInRampTestCooldown = true;
            await PlayPauseAsync();
        }

        /// <summary>
        /// Up and Down change intensity by one, except in a ramp test. Left and Right step the
        /// trainer level, Space toggles play, and M cycles the trainer mode.
        /// </summary>
        private void SetupKeyboardShortcuts()
        {
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("Up", () => Intensity++, () => !IsRampTest));
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("Down", () => Intensity--, () => !IsRampTest));
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("Left", DecrementTrainerModeLevel, null));
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("Right", IncrementTrainerModeLevel, null));
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("Space", () => PlayPause.ExecuteCommand(), null));
            _keyboardShortcutHandler.AddShortcut(KeyboardShortcutArea.RideShell, new KeyboardShortcut("M", () => CurrentTrainerMode = GetNextTrainerMode(), null));
        }

        /// <summary>
        /// Pedal-to-play needs the member's permission, and a missing member counts as not
        /// permitted. It also needs a player option other than the enum's default value.
        /// </summary>
        private void SetCanPedalToPlay()
        {
            var cadenceTriggeringPermitted = MemberModelCache.Current?.IsCadenceTriggeringPermitted ?? false;
            CanPedalToPlay =
                cadenceTriggeringPermitted
                && Model?.Player?.PedalToPlayOption != default(PedalToPlayOption);
        }

        /// <summary>
        /// Cycles through the supported modes and wraps around. With [Erg, Resistance, Standard]
        /// and Standard current, index 2+1=3 wraps to 0 and gives Erg. A current mode that is not
        /// in the list gives IndexOf -1, so the first mode is returned.
        /// </summary>
        private TrainerMode GetNextTrainerMode()
        {
            if (SupportedTrainerModes.Length <= 1)
            {
                return CurrentTrainerMode;
            }

            var currentTrainerModeIndex = SupportedTrainerModes.ToList().IndexOf(CurrentTrainerMode);

            var nextTrainerModeIndex = currentTrainerModeIndex + 1;
            nextTrainerModeIndex = nextTrainerModeIndex >= SupportedTrainerModes.Length ? 0 : nextTrainerModeIndex;
            return SupportedTrainerModes[nextTrainerModeIndex];
        }

        /// <summary>
        /// For resistance, the level drops by one, and the property setter ignores values below 0.
        /// For standard mode, the level comes from the mode's own Decrement.
        /// </summary>
        private void DecrementTrainerModeLevel()
        {
            // ERG Mode not supported for this shortcut.
            if (Model.Player.DeviceController.TrainerMode is IResistanceMode)
            {
                CurrentResistanceLevel--;
            }

            if (Model.Player.DeviceController.TrainerMode is IStandardMode standardMode)
            {
                CurrentStandardLevel = standardMode.Decrement().Level;
            }
        }

        /// <summary>
        /// Mirror of the decrement. A resistance step beyond 100 is ignored by the setter, and a
        /// standard step comes from the mode's Increment.
        /// </summary>
        private void IncrementTrainerModeLevel()
        {
            // ERG Mode not supported for this shortcut.
            if (Model.Player.DeviceController.TrainerMode is IResistanceMode)
            {
                CurrentResistanceLevel++;
            }

            if (Model.Player.DeviceController.TrainerMode is IStandardMode standardMode)
            {
                CurrentStandardLevel = standardMode.Increment().Level;
            }
        }

        /// <summary>
        /// Runs with the echo guard on, so these assignments do not rebuild the model's mode. For
        /// example, a resistance scale of 0.37 becomes level 37.
        /// </summary>
        private void SetTrainerProperties(ITrainerMode mode)
        {
            _trainerModeUpdating = true;
            CurrentTrainerMode = mode.ToTrainerMode();
            if (mode is IResistanceMode resistanceMode)
            {
                // resistanceMode.Scale takes value between 0 & 1 and we need 0-100.
                CurrentResistanceLevel = (int)Math.Round(resistanceMode.Scale * 100);
            }
            else if (mode is IStandardMode standardMode)
            {
                CurrentStandardLevel = standardMode.Level;
            }

            _trainerModeUpdating = false;
        }

        /// <summary>
        /// An existing ERG mode is kept, so retriggering does not replace it. Resistance level 37
        /// becomes a scale of 0.37f. Standard mode is rebuilt from the current level.
        /// </summary>
        private void SetTrainerMode()
        {
            switch (CurrentTrainerMode)
            {
                case TrainerMode.Erg:
                    if (!(Model.CurrentTrainerMode is IErgMode))
                    {
                        Model.CurrentTrainerMode = new ErgMode(TargetPower);
                    }
                    break;
                case TrainerMode.Resistance:
                    Model.CurrentTrainerMode = new ResistanceMode(CurrentResistanceLevel / 100f);
                    break;
                case TrainerMode.Standard:
                    Model.CurrentTrainerMode = new StandardMode(CurrentStandardLevel);
                    break;
            }
        }

        public ReactiveCommand<object, Unit> Calibrate { get; }
        public ReactiveCommand<object, Unit> ChangeVideo { get; }
        public ReactiveCommand<object, bool> Close { get; }
        public ReactiveCommand<object, AppState> EndWorkout { get; }
        public ReactiveCommand<object, Unit> FinishRampTest { get; }
        public ReactiveCommand<AppState, bool> QuitSave { get; }
        public ReactiveCommand<AppState, bool> QuitDiscard { get; }
        public ReactiveCommand<Unit, Unit> QuitCancel { get; }
        public ReactiveCommand<object, Unit> ShowFtpValueRecommendation { get; }
        public ReactiveCommand<Unit, Unit> ShowFtpIsInvalid { get; }
        public ReactiveCommand<object, Unit> ShowNoPowerWarning { get; }
        public ReactiveCommand<object, Unit> ShowDataLossWarning { get; }
        public ReactiveCommand<Unit, Unit> PersistStatsPanelHeight { get; }
        public ReactiveCommand<Unit, Unit> Rewind { get; }
        public ReactiveCommand<object, Unit> NotifyDurationMismatch { get; }
        public ReactiveCommand<Unit, Unit> OpenExtendIntervalOptionsCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DismissExtendIntervalCommand { get; set; }
        public ReactiveCommand<int, Unit> ExtendIntervalCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UndoExtendIntervalCommand { get; set; }

        /// <summary>
        /// The player is paused before the change-video screen opens.
        /// </summary>
        private Task DoChangeVideo()
        {
            Model.Player.Pause();
            return Navigation.ChangeVideoAsync(this);
        }

        /// <summary>
        /// Copies the current panel height into the member cache and saves the member through the
        /// member model service.
        /// </summary>
        private Task DoPersistStatsPanelHeight()
        {
            MemberModelCache.Current.RideStatsPanelHeight = RideStatsPanelHeight;
            return GetDependency<IMemberModelService>().Save(MemberModelCache.Current);
        }

        public Task DoRewind()
        {
            PlotViewModel.Rewind();
            return Task.FromResult(true);
        }

        /// <summary>
        /// The red "Cancel" button reopens video selection. "Continue", or any other result, keeps
        /// the current video.
        /// </summary>
        public async Task DoNotifyDurationMismatch(TimeSpan videoDuration)
        {
            var promptModel = new PromptModel
            {
                RedButtonText = "Cancel",
                GreenButtonText = "Continue",
                Title = "Duration Mismatch",
                Message = $"The duration of {System.IO.Path.GetFileName(VideoPath)} is {videoDuration.ToString("g")} and the workout duration is {WorkoutModel.Duration.ToString("g")}. Have you selected the right workout version of the video?"
            };
            var promptResult = await Navigation.PromptAsync(this, promptModel);
            if (PromptResult.Red == promptResult)
            {
                await Navigation.ChangeVideoAsync(this);
            }
        }

        /// <summary>
        /// Undoes the start lock that a quit flow may have set, returns the shell to Normal and
        /// hides the interval summary.
        /// </summary>
        private Task DoQuitCancel()
        {
            Model.Player.AllowStart = true;
            ShellViewModel.AppState = AppState.Normal;
            ShellViewModel.HideIntervalSummary.ExecuteCommand();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns true at once. The real work runs after the player's complete or discard task
        /// finishes, because Defer starts that task only on subscription. Afterwards the steps run
        /// in order: hide the summary, close if Normal, discard the stored record, then handle app
        /// closing or logout according to the AppState.
        /// </summary>
        private Task<bool> DoQuit(bool discard, AppState appState)
        {
            ShellViewModel.AppState = appState;
            Logger.WriteLine($"DoQuit [AppFlow] - Discard: {discard}, appState: {appState}", GetType().Name);
            Model.IsDiscarding = discard;
            Model.IsClosing = true;

            var player = Model.Player;

            Observable
                .Defer(() => (discard ? player.DiscardWorkoutAsync() : player.CompleteWorkoutAsync()).ToObservable())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    ShellViewModel.HideIntervalSummary.ExecuteCommand();
                    if (appState == AppState.Normal)
                    {
                        await Close.Execute(true);
                    }

                    if (discard)
                    {
                        // The stored record is found in the cache by the player's record id. If
                        // there is no record or no match, nothing is discarded.
                        var workoutRecordModel = WorkoutRecordModelCache.Data
                            .FirstOrDefault(m => m.Id == Model.Player.WorkoutRecord?.Id);
                        if (workoutRecordModel != null)
                        {
                            WorkoutRecordModelService.Discard(workoutRecordModel);
                        }
                    }

                    if (appState == AppState.Closing)
                    {
                        await ShellViewModel.HandleAppClosingCommand.Execute();
                    }

                    if (appState == AppState.LoggingOut)
                    {
                        await ProfileViewModel.LogOut.Execute();
                    }
                }
            );

            return Task.FromResult(true);
        }

        /// <summary>
        /// These extend-interval flags and texts have private setters and are changed only by the
        /// extend-interval handlers in this class.
        /// </summary>
        public bool ShowExtendIntervalOptions
        {
            get => _showExtendIntervalOptions;
            private set => this.RaiseAndSetIfChanged(ref _showExtendIntervalOptions, value);
        }
        public bool ShowExtendIntervalButton
        {
            get => _showExtendIntervalButton;
            private set => this.RaiseAndSetIfChanged(ref _showExtendIntervalButton, value);
        }
        public bool ShowExtendIntervalUndo
        {
            get => _showExtendIntervalUndo;
            private set => this.RaiseAndSetIfChanged(ref _showExtendIntervalUndo, value);
        }
        public string ExtendIntervalOptionsTitleText
        {
            get => _extendIntervalOptionsTitleText;
            private set => this.RaiseAndSetIfChanged(ref _extendIntervalOptionsTitleText, value);
        }
        public string ExtendIntervalButtonText
        {
            get => _extendIntervalButtonText;
            private set => this.RaiseAndSetIfChanged(ref _extendIntervalButtonText, value);
        }
        public string ExtendIntervalUndoText
        {
            get => _extendIntervalUndoText;
            private set => this.RaiseAndSetIfChanged(ref _extendIntervalUndoText, value);
        }
        public string ExtendIntervalUndoDurationText
        {
            get => _extendIntervalUndoDurationText;
            private set => this.RaiseAndSetIfChanged(ref _extendIntervalUndoDurationText, value);
        }
        public int? CurrentCadence => _currentCadence.Value;
        public string CurrentCadenceFormatted => _currentCadenceFormatted.Value;
        public int? CurrentHeartRate => _currentHeartRate.Value;
        public string CurrentHeartRateFormatted => _currentHeartRateFormatted.Value;
        public int? CurrentPower => _currentPower.Value;
        public string CurrentPowerFormatted => _currentPowerFormatted.Value;
        public int CurrentTargetPower => _currentTargetPower.Value;
        public string CurrentTargetPowerFormatted => _currentTargetPowerFormatted.Value;
        public RideDevicesViewModel DevicesViewModel { get; }
        public IWorkoutData CurrentWorkoutData => _currentWorkoutData.Value;

        /// <summary>
        /// The setter only forwards to the player. The getter changes when the player reports the
        /// new intensity, so Intensity++ reads the reported value and asks for one more.
        /// </summary>
        public int Intensity
        {
            get => _intensity.Value;
            set => Model.Player.SetIntensity(value);
        }

        public TimeSpan IntervalTimeRemaining => _intervalTimeRemaining.Value;
        public string IntervalTimeRemainingFormatted => _intervalTimeRemainingFormatted.Value;

        public bool IsRunning => _isRunning.Value;
        public bool IsCompleted => _isCompleted.Value;

        public bool IsCountingDown => _isCountingDown.Value;

        public bool IsVideo => _isVideo.Value;

        /// <summary>
        /// The setter writes to the model, and the value returns through the helper that watches
        /// Model.IsVideoAspectRatioWide.
        /// </summary>
        public bool IsVideoAspectRatioWide
        {
            get => _isVideoAspectRatioWide.Value;
            set => Model.IsVideoAspectRatioWide = value;
        }

        public RideLastIntervalSummaryViewModel LastIntervalSummaryViewModel { get; }

        /// <summary>
        /// Writes go to Model.Mode and come back through the _mode helper. The setter is private,
        /// so outside callers go through SetMode and its throttle.
        /// </summary>
        public RideViewMode Mode
        {
            get => _mode.Value;
            private set
            {
                Model.Mode = value;
                Logger.WriteLine($"set_Mode [AppFlow] - Mode changed to {value}", GetType().Name);
            }
        }

        public bool IsFullMode => _isFullMode.Value;

        public ReactiveCommand<object, Unit> NavigateToDevices { get; }

        /// <summary>
        /// Navigation is resolved on first use and cached in _navigation.
        /// </summary>
        private RideNavigation Navigation => _navigation ?? (_navigation = GetDependency<RideNavigation>());
        private RideNavigation _navigation;

        public ReactiveCommand<object, Unit> PlayPause { get; }

        public PlotViewModel PlotViewModel
        {
            get => _plotViewModel;
            private set => this.RaiseAndSetIfChanged(ref _plotViewModel, value);
        }

        public PlotViewModel PlotViewModelLeft
        {
            get => _plotViewModelLeft;
            private set => this.RaiseAndSetIfChanged(ref _plotViewModelLeft, value);
        }

        public PlotViewModel PlotViewModelRight
        {
            get => _plotViewModelRight;
            private set => this.RaiseAndSetIfChanged(ref _plotViewModelRight, value);
        }

        public RidePowerViewModel PowerViewModel { get; }

        public PlayerState State => _state.Value;

        /// <summary>
        /// Queues a mode change. The constructor's throttled subscription applies it to Mode.
        /// </summary>
        public void SetMode(RideViewMode mode)
        {
            _modeSubject.OnNext(mode);
        }

        private readonly ISubject<RideViewMode> _modeSubject = new Subject<RideViewMode>();

        public TimeSpan TotalTime => _totalTime.Value;

        public double RideStatsPanelHeight
        {
            get => _rideStatsPanelHeight;
            set => this.RaiseAndSetIfChanged(ref _rideStatsPanelHeight, value);
        }

        public double NewRideStatsPanelHeight
        {
            get => _newRideStatsPanelHeight;
            set => this.RaiseAndSetIfChanged(ref _newRideStatsPanelHeight, value);
        }

        public bool CanRewind
        {
            get => _canRewind;
            private set => this.RaiseAndSetIfChanged(ref _canRewind, value);
        }

        public bool CanPedalToPlay
        {
            get => _canPedalToPlay;
            private set => this.RaiseAndSetIfChanged(ref _canPedalToPlay, value);
        }

        public RideTextViewModel TextViewModel
        {
            get => _textViewModel;
            private set => this.RaiseAndSetIfChanged(ref _textViewModel, value);
        }

        public string TotalTimeFormatted => _totalTimeFormatted.Value;

        public string WorkoutName => _workoutName.Value;

        /// <summary>
        /// The setter updates the member cache and starts a save that it does not wait for. The new
        /// value reaches the getter through the cache pipeline.
        /// </summary>
        public double VideoVolume
        {
            get => _videoVolume.Value;
            set
            {
                MemberModelCache.Current.VideoVolume = value;
                GetDependency<IMemberModelService>().Save(MemberModelCache.Current);
            }
        }

        public string VideoPath => _videoPath.Value;

        public WorkoutModel WorkoutModel => _workoutModel.Value;

        /// <summary>
        /// These three are resolved through GetDependency on every access and are not cached.
        /// </summary>
        public ShellViewModel ShellViewModel => GetDependency<ShellViewModel>();

        public ProfileViewModel ProfileViewModel => GetDependency<ProfileViewModel>();

        public MemberModelCache MemberModelCache => GetDependency<MemberModelCache>();

        private IModelCache<WorkoutModel> WorkoutModelCache =>
            _workoutModelCache ?? (_workoutModelCache = GetDependency<IModelCache<WorkoutModel>>());

        private IModelCache<WorkoutRecordModel> WorkoutRecordModelCache =>
            _workoutRecordModelCache ??
            (_workoutRecordModelCache = GetDependency<IModelCache<WorkoutRecordModel>>());

        private IWorkoutRecordModelService WorkoutRecordModelService =>
            _workoutRecordModelService ??
            (_workoutRecordModelService = GetDependency<IWorkoutRecordModelService>());

        private IModelCache<WorkoutModel> _workoutModelCache;

        private IModelCache<WorkoutRecordModel> _workoutRecordModelCache;

        private IWorkoutRecordModelService _workoutRecordModelService;

        public TrainerMode[] SupportedTrainerModes => _supportedTrainerModes.Value;

        public TrainerMode CurrentTrainerMode
        {
            get => _currentTrainerMode;
            set => this.RaiseAndSetIfChanged(ref _currentTrainerMode, value);
        }

        /// <summary>
        /// Values outside 0 to 100 are dropped without a change notification. At 100, the Right
        /// shortcut leaves the level at 100.
        /// </summary>
        public int CurrentResistanceLevel
        {
            get => _currentResistanceLevel;
            set
            {
                if (value >= 0 && value <= 100)
                {
                    this.RaiseAndSetIfChanged(ref _currentResistanceLevel, value);
                }
            }
        }

        public StandardLevel CurrentStandardLevel
        {
            get => _currentStandardLevel;
            set => this.RaiseAndSetIfChanged(ref _currentStandardLevel, value);
        }

        public bool IsVirtuallyPaused => _isVirtuallyPaused.Value;
        public bool IsTrulyStopped => _isTrulyStopped.Value;
        public bool IsBetweenRampTestMainEffortAndCooldown => _isBetweenRampTestMainEffortAndCooldown.Value;
        public bool IsInRampTestCooldown => _isInRampTestCooldown.Value;
        public bool IsNonRampTestPlayPauseOverlayVisible => _isNonRampTestPlayPauseOverlayVisible.Value;
        public bool IsRampTestCooldownOverlayVisible => _isRampTestCooldownOverlayVisible.Value;
        public bool IsRampTestCompleteOverlayVisible => _isRampTestCompleteOverlayVisible.Value;
        public bool IsRampTestWelcomeOverlayVisible => _isRampTestWelcomeOverlayVisible.Value;
        public bool IsRampTestOverlayVisible => _isRampTestOverlayVisible.Value;
        public bool IsRampTestMainEffortFinished => _isRampTestMainEffortFinished.Value;
        public bool IsRampTest => _isRampTest.Value;
        public bool IsChangingIntensityAllowed => _isChangingIntensityAllowed.Value;
        public string PedalToPlayLabelText => _pedalToPlayLabelText.Value;
        public ushort TargetPower => _targetPower.Value;

        /// <summary>
        /// There is no backing field. The getter reads the handler's focus, and setting false
        /// clears that focus to null. That is why the change is raised by hand.
        /// </summary>
        public bool AcceptKeyboardShortcuts
        {
            get => _keyboardShortcutHandler.FocusedArea == KeyboardShortcutArea.RideShell;
            set
            {
                _keyboardShortcutHandler.FocusedArea = value ? KeyboardShortcutArea.RideShell : (KeyboardShortcutArea?)null;
                this.RaisePropertyChanged(nameof(AcceptKeyboardShortcuts));
            }
        }
        /// <summary>
        /// Old subscriptions are purged first. TextViewModel receives even a null model before the
        /// early return, while the other child view models are updated only when a model is
        /// present.
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            _modelSubscriptions.Purge();
            _plotModelSubscriptions.Purge();

            if (TextViewModel != null)
            {
                TextViewModel.Model = Model;
            }

            if (Model == null)
            {
                return;
            }

            if (LastIntervalSummaryViewModel != null)
            {
                LastIntervalSummaryViewModel.Model = Model.Player;
            }

            if (PowerViewModel != null)
            {
                PowerViewModel.Model = Model.Player;
            }

            _modelSubscriptions
                .Register(Model.Player.CurrentCourseObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnCurrentCourseChanged));

            // Copies the player's current trainer mode into the properties under the echo guard
            // before any user edit.
            SetTrainerProperties(Model.Player.DeviceController.TrainerMode);
            // The first start with a power device replaces this gate with one that always permits.
            // Without a power device, the start waits on the no-power dialog, which runs on the
            // dispatcher.
            Model.Player.PermitStart = () =>
            {
                if (Model.Player.DeviceController.HasPowerDevice())
                {
                    Model.Player.PermitStart = () => Task.FromResult(true);
                    return Task.FromResult(true);
                }

                var tcs = new TaskCompletionSource<bool>();
                _dispatcherService.Invoke(() =>
                {
                    var model = new NoPowerModel();
                    // The dialog's first non-null answer completes the flow. Ignoring the warning
                    // permits the start and starts the player. Otherwise the gate becomes a live
                    // power-device check and the devices screen opens.
                    model.ObservableForProperty(m => m.IgnoreNoPowerWarning)
                        .Where(c => c.Value.HasValue)
                        .Select(c => c.Value ?? true)
                        .FirstAsync()
                        .Subscribe(ignoreNoPower =>
                        {
                            if (ignoreNoPower)
                            {
                                Model.Player.PermitStart = () => Task.FromResult(true);
                                Model.Player.Start();
                            }
                            else
                            {
                                Model.Player.PermitStart = () => Task.FromResult(Model.Player.DeviceController.HasPowerDevice());
                                NavigateToDevices.ExecuteCommand();
                            }

                            // The start that is waiting on this gate gets the rider's answer: true
                            // only when the warning was ignored.
                            tcs.SetResult(ignoreNoPower);
                        });
                    ShowNoPowerWarning.ExecuteCommand(model);
                });

                return tcs.Task;
            };
        }

        /// <summary>
        /// Does nothing once completion has started or finished. Otherwise it toggles by State, so
        /// both Paused and Stopped lead to Start.
        /// </summary>
        private Task PlayPauseAsync()
        {
            if (IsCompleted || Model.Player.IsCompleting || Model.Player.IsCompleted)
            {
                return Task.FromResult(true);
            }

            if (PlayerState.Running == State)
            {
                Model.Player.Pause();
            }
            else
            {
                Model.Player.Start();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Releases the subscriptions, clears the shortcut focus so ride shortcuts stop firing,
        /// then disposes each child view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _modelSubscriptions.Dispose();
            _plotModelSubscriptions.Dispose();
            AcceptKeyboardShortcuts = false;
            DevicesViewModel.Dispose();
            LastIntervalSummaryViewModel.Dispose();
            PowerViewModel.Dispose();
            TextViewModel.Dispose();
        }

        /// <summary>
        /// Helpers behind the read-only properties. Each one is assigned once in the constructor by
        /// Bind or ToProperty.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int?> _currentCadence;
        private readonly ObservableAsPropertyHelper<string> _currentCadenceFormatted;
        private readonly ObservableAsPropertyHelper<int?> _currentHeartRate;
        private readonly ObservableAsPropertyHelper<string> _currentHeartRateFormatted;
        private readonly ObservableAsPropertyHelper<int?> _currentPower;
        private readonly ObservableAsPropertyHelper<string> _currentPowerFormatted;
        private readonly ObservableAsPropertyHelper<int> _currentTargetPower;
        private readonly ObservableAsPropertyHelper<string> _currentTargetPowerFormatted;

        private readonly ObservableAsPropertyHelper<IWorkoutData> _currentWorkoutData;
        private readonly ObservableAsPropertyHelper<int> _intensity;
        private readonly ObservableAsPropertyHelper<TimeSpan> _intervalTimeRemaining;
        private readonly ObservableAsPropertyHelper<string> _intervalTimeRemainingFormatted;
        private readonly ObservableAsPropertyHelper<bool> _isRunning;
        private readonly ObservableAsPropertyHelper<bool> _isCompleted;
        private readonly ObservableAsPropertyHelper<bool> _isCountingDown;
        private readonly ObservableAsPropertyHelper<bool> _isVideo;
        private readonly ObservableAsPropertyHelper<bool> _isVideoAspectRatioWide;
        private readonly ObservableAsPropertyHelper<RideViewMode> _mode;
        private readonly ObservableAsPropertyHelper<bool> _isFullMode;
        private readonly ObservableAsPropertyHelper<PlayerState> _state;
        private readonly ObservableAsPropertyHelper<TimeSpan> _totalTime;
        private readonly ObservableAsPropertyHelper<string> _totalTimeFormatted;
        private readonly ObservableAsPropertyHelper<string> _workoutName;
        private readonly ObservableAsPropertyHelper<double> _videoVolume;
        private readonly ObservableAsPropertyHelper<string> _videoPath;
        private readonly ObservableAsPropertyHelper<WorkoutModel> _workoutModel;
        private readonly ObservableAsPropertyHelper<TrainerMode[]> _supportedTrainerModes;

        private bool _showExtendIntervalOptions;
        private bool _showExtendIntervalButton;
        private bool _showExtendIntervalUndo;
        private string _extendIntervalOptionsTitleText;
        private string _extendIntervalButtonText;
        private string _extendIntervalUndoText;
        private string _extendIntervalUndoDurationText;

        /// <summary>
        /// Last availability reported by the player. Dismissing the options or ending undo uses it
        /// to restore the button.
        /// </summary>
        private bool _canExtendInterval;

        private PlotViewModel _plotViewModel;
        private PlotViewModel _plotViewModelLeft;
        private PlotViewModel _plotViewModelRight;
        private double _rideStatsPanelHeight;
        private RideTextViewModel _textViewModel;
        private double _newRideStatsPanelHeight;
        private bool _canRewind;
        private bool _canPedalToPlay;
        private TrainerMode _currentTrainerMode;
        private int _currentResistanceLevel;
        private StandardLevel _currentStandardLevel;

        /// <summary>
        /// Helpers for the derived pause, overlay and ramp-test flags, each assigned once in the
        /// constructor's pipelines.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isVirtuallyPaused;
        private readonly ObservableAsPropertyHelper<bool> _isTrulyStopped;
        private readonly ObservableAsPropertyHelper<bool> _isBetweenRampTestMainEffortAndCooldown;
        private readonly ObservableAsPropertyHelper<bool> _isInRampTestCooldown;
        private readonly ObservableAsPropertyHelper<bool> _isNonRampTestPlayPauseOverlayVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRampTestCooldownOverlayVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRampTestCompleteOverlayVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRampTestWelcomeOverlayVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRampTestOverlayVisible;
        private readonly ObservableAsPropertyHelper<bool> _isRampTestMainEffortFinished;
        private readonly ObservableAsPropertyHelper<bool> _isRampTest;
        private readonly ObservableAsPropertyHelper<bool> _isChangingIntensityAllowed;
        private readonly ObservableAsPropertyHelper<string> _pedalToPlayLabelText;
        private readonly ObservableAsPropertyHelper<ushort> _targetPower;
    }
}
