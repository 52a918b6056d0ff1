/*
 * Handles leaving a ride screen and showing notifications over it. The constructor builds one
 * reusable path per destination or notification with a fluent builder, and each public method only
 * invokes one of those paths. Paths that leave the ride for a main-region page share two hooks:
 * OnNavigatingAway runs before the page opens and OnNavigatedAway runs after it. Notification
 * paths pick their region from the ride's mode and use the separate notification window when it is
 * Minimal. Completing or discarding with MetricsUpdate runs both hooks directly and shows no page.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluegiga.Devices;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Navigation
{
    public class RideNavigation : NavigationModule<RideViewModel>
    {
        /// <summary>
        /// Each path is built once in the constructor, and its second type argument is the value
        /// its Invoke takes, passed on to the model factory.
        /// </summary>
        private readonly IPathInvokable<RideViewModel, Unit>                                      _calibratePath;
        private readonly IPathInvokable<RideViewModel, Unit>                                      _changeVideoPath;
        private readonly IPathInvokable<RideViewModel, Unit>                                      _devicesPath;
        private readonly IPathInvokable<RideViewModel, AppState>                                  _endPath;
        private readonly IPathInvokable<RideViewModel, AppState>                                  _navigateToCalenderPath;
        private readonly IPathInvokable<RideViewModel, AppState>                                  _discardPath;
        private readonly IPathInvokable<RideViewModel, int>                                       _dataLossWarningPath;
        private readonly IPathInvokable<RideViewModel, NoPowerModel>                              _noPowerPath;
        private readonly IPathInvokable<RideViewModel, FtpRecommendationModel>                    _recommendationsPath;
        private readonly IPathInvokable<RideViewModel, FtpIsInvalidModel>                         _ftpIsInvalidPath;
        private readonly IPathInvokable<RideViewModel, WorkoutRecordModel>                        _displayWorkoutRecordPath;
        private readonly ISystemInfoProvider                                                      _systemInfoProvider;

        public RideNavigation(IAccessor accessor, ISystemInfoProvider systemInfoProvider)
            : base(accessor)
        {
            // A missing provider fails construction at once instead of at first use.
            _systemInfoProvider = systemInfoProvider ?? throw new ArgumentNullException(nameof(systemInfoProvider));

            // Calibration opens by itself in the ride modal region with the calibration model of the
            // ride's trainer that can spin down, built as the devices page builds it.
            _calibratePath = As().Show<SpindownViewModel>().ByItself().In(RegionNames.RideModal).WithModel((viewModel, _) =>
            {
                var trainer = SpindownTrainer(viewModel);
                var deviceModel = GetDependency<IPhysicalDeviceModelFactory>().Create(trainer);
                // The trainer is looked up again when the path runs. Reached through
                // CalibrateAsync it is non-null, and an InRideTwo trainer gets its own spindown
                // model type.
                return trainer is InRideTwo ? new InRideTwoSpindownModel(accessor, deviceModel) : new SpindownCalibrationModel(accessor, deviceModel);
            });

            // Shows the workout record by itself in the general modal region and passes the model
            // through. The calendar path invokes it once navigation is done.
            _displayWorkoutRecordPath = As<WorkoutRecordModel>().Show<WorkoutRecordViewModel>().ByItself().In(RegionNames.Modal).WithModel(m => m);
            // Reuses an open no-power notification rather than stacking a second one.
            _noPowerPath = As<NoPowerModel>().Show<NoPowerViewModel>().In(viewModel => viewModel.Mode != RideViewMode.Minimal ? RegionNames.RideNotification : RegionNames.RideNotificationWindow).ReuseIfExists(true).WithModel(m => m);

            // The navigating hook waits 250 ms before the view is shown, and the path also carries
            // a 0.2 s Delay.
            _recommendationsPath = As<FtpRecommendationModel>()
                .OnNavigatingAwait((rideViewModel, thresholdValueRecommendationsModel) => Task.Delay(250))
                .Show<FtpRecommendationViewModel>()
                .In(viewModel => viewModel.Mode != RideViewMode.Minimal ? RegionNames.RideNotification : RegionNames.RideNotificationWindow)
                .ReuseIfExists(true)
                .WithModel(m => m)
                .Delay(TimeSpan.FromSeconds(.2));

            // The model passed to Invoke is not used here, because the factory builds a new
            // FtpIsInvalidModel from the ride view model.
            _ftpIsInvalidPath = As<FtpIsInvalidModel>().Show<FtpIsInvalidViewModel>().In(viewModel => viewModel.Mode != RideViewMode.Minimal ? RegionNames.RideNotification : RegionNames.RideNotificationWindow).ReuseIfExists(true).WithModel((viewModel, _) => new FtpIsInvalidModel(viewModel));

            _navigateToCalenderPath = As<AppState>().OnNavigatingAwait(OnNavigatingAway).Show<CalendarViewModel>().In(RegionNames.Main).ReuseIfExists(true).WithModel(m => m).Delay(TimeSpan.FromSeconds(.2))
                .OnNavigatedAwait((viewModel, _) => OnNavigatedAway(viewModel))
                .OnNavigated((viewModel, targetViewModel) =>
                {
                    // When the player has no workout record, the key is null. If the cache returns
                    // no model, no record is displayed and the calendar stays as it is.
                    WorkoutRecordModel workoutRecordModel = GetDependency<IIndexedModelCache<WorkoutRecordModel, string>>().Get(viewModel.Model.Player.WorkoutRecord?.Id);

                    if (workoutRecordModel != null)
                    {
                        _displayWorkoutRecordPath.Invoke(viewModel, workoutRecordModel);
                    }
                });

            // The workouts page gets a fresh empty object as its model. Leaving follows the same
            // fade and close hooks as the calendar path.
            _discardPath = As<AppState>().OnNavigatingAwait(OnNavigatingAway)
                                     .Show<WorkoutsViewModel>().In(RegionNames.Main).ReuseIfExists(true).WithModel(() => new object())
                                     .Delay(TimeSpan.FromSeconds(.2))
                                     .OnNavigatedAwait((viewModel, _) => OnNavigatedAway(viewModel));

            // The devices model is resolved from the dependency container each time the path
            // builds its model.
            _devicesPath = As()
                .OnNavigatingAwait(OnNavigatingAway)
                .Show<DevicesViewModel>()
                .In(RegionNames.Main)
                .ReuseIfExists(true)
                .WithModel(GetDependency<DevicesModel>)
                .Delay(TimeSpan.FromSeconds(.2))
                .OnNavigatedAwait((viewModel, _) => OnNavigatedAway(viewModel));

            // The int is a target tick. The warning model holds a callback that moves the player
            // to that tick when the callback is run.
            _dataLossWarningPath = As<int>()
                                   .Show<WorkoutDataLossWarningViewModel>()
                                   .In(vm => vm.Mode != RideViewMode.Minimal ? RegionNames.RideNotification : RegionNames.RideNotificationWindow)
                                   .ReuseIfExists(true)
                                   .WithModel((viewModel, targetTick) => new WorkoutDataLossWarningModel(() => viewModel.Model.Player.ChangeTicks(targetTick)));

            // The end notification takes the app state so the model knows which outcome the ride
            // ended with.
            _endPath = As<AppState>().Show<WorkoutEndViewModel>()
                                 .In(vm => vm.Mode != RideViewMode.Minimal ? RegionNames.RideNotification : RegionNames.RideNotificationWindow)
                                 .ReuseIfExists(true)
                                 .WithModel((viewModel, appState) => new WorkoutEndModel(viewModel, appState));

            // The player is passed as a function, so it is read when the selection model asks for
            // it. Once the selection view opens, the ride itself is closed.
            _changeVideoPath = As()
                .Show<RideVideoSelectViewModel>()
                .In(RegionNames.Ride)
                .ByItself()
                .WithModel((viewModel, _) => new RideVideoSelectModel(viewModel.WorkoutModel, () => viewModel.Model.Player))
                .OnNavigatedAwait<RideViewModel, RideVideoSelectViewModel, Unit>((viewModel, _) => Close(viewModel));
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        public ShellViewModel ShellViewModel => GetDependency<ShellViewModel>();

        /// <summary>
        /// Runs the ride's Close command with true, then waits 0.2 s before returning to the
        /// caller.
        /// </summary>
        private static async Task Close(RideViewModel viewModel)
        {
            await viewModel.Close.Execute(true);
            await Task.Delay(TimeSpan.FromSeconds(.2));
        }

        /// <summary>
        /// Closes whatever the modal region holds, if that region has a closeable behavior. The
        /// 0.25 s wait happens only when something was closed.
        /// </summary>
        private async Task CloseModal()
        {
            ICloseableBehavior closeableBehavior = PresentationEngine.GetBehavior<ICloseableBehavior>(RegionNames.Modal);

            if (closeableBehavior != null)
            {
                closeableBehavior.Close();
                await Task.Delay(TimeSpan.FromSeconds(.25));
            }
        }

        /// <summary>
        /// Prompts follow the same region rule as the notification paths.
        /// </summary>
        protected override string GetPromptRegionName(RideViewModel viewModel, PromptModel model)
        {
            if (viewModel.Mode == RideViewMode.Minimal)
            {
                return RegionNames.RideNotificationWindow;
            }

            return RegionNames.RideNotification;
        }

        /// <summary>
        /// Runs after the target page is shown. It closes any open modal first, and it fades the
        /// shell in only when the ride view's mode is Minimal.
        /// </summary>
        private async Task OnNavigatedAway(RideViewModel viewModel)
        {
            await CloseModal();
            if (viewModel.Mode == RideViewMode.Minimal)
            {
                await ShellViewModel.FadeIn.Execute();
            }
        }

        /// <summary>
        /// In minimal mode the shell fades out and leaves minimal mode before the ride is closed.
        /// Otherwise only the ride is closed.
        /// </summary>
        private async Task OnNavigatingAway(RideViewModel viewModel)
        {
            if (viewModel.Mode == RideViewMode.Minimal)
            {
                await ShellViewModel.FadeOut.Execute();
                // Cleared after the fade-out finishes.
                ShellViewModel.IsMinimal = false;
            }

            await Close(viewModel);
        }

        /// <summary>
        /// With no trainer that can spin down, Calibrate does nothing and the ride goes on.
        /// </summary>
        public Task CalibrateAsync(RideViewModel viewModel) =>
            SpindownTrainer(viewModel) == null ? Task.CompletedTask : _calibratePath.Invoke(viewModel, Unit.Default);

        /// <summary>
        /// Returns the first trainer that implements ISpindownCalibratable, or null when none of
        /// the player's trainers does.
        /// </summary>
        private static ITrainerDevice SpindownTrainer(RideViewModel viewModel) =>
            viewModel.Model.Player.DeviceController.GetDevices<ITrainerDevice>().FirstOrDefault(trainer => trainer is ISpindownCalibratable);

        public Task ChangeVideoAsync(RideViewModel viewModel) => _changeVideoPath.Invoke(viewModel, Unit.Default);

        /// <summary>
        /// MetricsUpdate runs the leave and return hooks back to back on a pool thread, with no
        /// calendar page and no record display. Any other state goes to the calendar path.
        /// </summary>
        public Task CompleteAsync(RideViewModel viewModel, AppState appState)
        {
            if (appState == AppState.MetricsUpdate)
            {
                return Task.Run(async () =>
                {
                    await OnNavigatingAway(viewModel);
                    await OnNavigatedAway(viewModel);
                });
            }

            return _navigateToCalenderPath.Invoke(viewModel, appState);
        }

        /// <summary>
        /// Mirrors CompleteAsync, except that other states go to the workouts page instead of the
        /// calendar.
        /// </summary>
        public Task DiscardAsync(RideViewModel viewModel, AppState appState)
        {
            if (appState == AppState.MetricsUpdate)
            {
                return Task.Run(async () =>
                {
                    await OnNavigatingAway(viewModel);
                    await OnNavigatedAway(viewModel);
                });
            }

            return _discardPath.Invoke(viewModel, appState);
        }

        /// <summary>
        /// Only shows the end notification, without leaving the ride.
        /// </summary>
        public Task EndWorkoutAsync(RideViewModel viewModel, AppState appState) => _endPath.Invoke(viewModel, appState);

        public Task NavigateToDevicesAsync(RideViewModel viewModel) => _devicesPath.Invoke(viewModel, Unit.Default);

        /// <summary>
        /// These wrappers invoke their notification paths with the caller's model. The exception is
        /// FtpIsInvalidAsync, whose model is rebuilt by the path.
        /// </summary>
        public Task WarnNoPowerAsync(RideViewModel      viewModel, NoPowerModel model) => _noPowerPath.Invoke(viewModel,      model);
        public Task WarnDataLossAsync(RideViewModel     viewModel, int          targetTick) => _dataLossWarningPath.Invoke(viewModel, targetTick);
        public Task RecommendFtpValueAsync(RideViewModel viewModel, FtpRecommendationModel model) => _recommendationsPath.Invoke(viewModel, model);
        public Task FtpIsInvalidAsync(RideViewModel      viewModel) => _ftpIsInvalidPath.Invoke(viewModel, new FtpIsInvalidModel(viewModel));
    }
}
