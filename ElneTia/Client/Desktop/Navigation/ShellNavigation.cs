/*
 * Exposes four shell-level navigation paths, each built once in the constructor and run by a
 * one-line public method. Three of them show RideViewModel in the Ride region, reusing an existing
 * one, with RideModelCache.Current as its model. After a short delay, these three run a command on
 * the ride view model: show an FTP recommendation, flag an invalid FTP, or end the workout. The
 * fourth path shows an update notice in the Notification region. The two fade hooks share the
 * shell's fade state around the end-ride step.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.ViewModels.Notifications;

namespace ElneTia.Client.Desktop.Navigation
{
    public class ShellNavigation : NavigationModule<ViewModels.ShellViewModel>
    {
        private readonly IPathInvokable<ViewModels.ShellViewModel, Unit> _endRidePath;
        private readonly IPathInvokable<ViewModels.ShellViewModel, Unit> _updateNotificationsPath;
        private readonly IPathInvokable<ViewModels.ShellViewModel, FtpRecommendationModel> _ftpValueRecommendationPath;
        private readonly IPathInvokable<ViewModels.ShellViewModel, FtpIsInvalidModel> _ftpIsInvalidPath;

        public ShellNavigation(ElneTia.Interfaces.IAccessor accessor) : base(accessor)
        {
            _ftpValueRecommendationPath = As<FtpRecommendationModel>()
                .Show<ViewModels.RideViewModel>().In(RegionNames.Ride).ReuseIfExists()
                .WithModel(() => RideModelCache.Current)
                .Delay(TimeSpan.FromSeconds(.1))
                .OnNavigated((_, targetViewModel, model) =>
                {
                    targetViewModel.ShowFtpValueRecommendation.ExecuteCommand(model);
                });

            _ftpIsInvalidPath = As<FtpIsInvalidModel>()
                .Show<ViewModels.RideViewModel>().In(RegionNames.Ride).ReuseIfExists()
                .WithModel(() => RideModelCache.Current)
                .Delay(TimeSpan.FromSeconds(.1))
                .OnNavigated((_, targetViewModel, model) =>
                {
                    // An invalid FTP triggers this command with default as its argument; the
                    // FtpIsInvalidModel passed to the path is not handed on here.
                    targetViewModel.ShowFtpIsInvalid.ExecuteCommand(default);
                });

            // The path runs in this order: fade out before navigating, show the ride view, wait
            // 0.2 s, then fade back in and end the workout.
            _endRidePath = As()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<ViewModels.RideViewModel>().In(RegionNames.Ride).ReuseIfExists()
                .WithModel(() => RideModelCache.Current)
                .Delay(TimeSpan.FromSeconds(.2))
                .OnNavigatedAwait(OnNavigatedToRide);

            // The model here is the Unit passed by UpdateAvailableAsync, boxed to object.
            _updateNotificationsPath = As()
                .Show<ViewModels.Notifications.UpdateAvailableViewModel>()
                .In(RegionNames.Notification)
                .WithModel(m => (object)m);
        }

        /// <summary>
        /// The shell is faded back in only when the ride view is in Minimal mode. The workout is
        /// ended with AppState.Loading after that fade completes.
        /// </summary>
        private async Task OnNavigatedToRide(ViewModels.ShellViewModel shellViewModel, ViewModels.RideViewModel rideViewModel)
        {
            if (ViewModels.RideViewMode.Minimal == rideViewModel.Mode)
                await shellViewModel.FadeIn.Execute();

            await rideViewModel.EndWorkout.Execute(ElneTia.Interfaces.Enum.AppState.Loading);
        }

        private async Task OnNavigatingToRide(ViewModels.ShellViewModel shellViewModel)
        {
            // With no cached ride, the null-conditional comparison is false, so neither the
            // fade-out nor the IsMinimal flag happens.
            if (RideModelCache.Current?.Mode == ViewModels.RideViewMode.Minimal)
            {
                await shellViewModel.FadeOut.Execute();
                shellViewModel.IsMinimal = true;
            }
        }

        public Task EndRideAsync(ViewModels.ShellViewModel viewModel) => _endRidePath.Invoke(viewModel, Unit.Default);

        public Task RecommendFtpValueAsync(ViewModels.ShellViewModel viewModel, FtpRecommendationModel model) => _ftpValueRecommendationPath.Invoke(viewModel, model);

        public Task UpdateAvailableAsync(ViewModels.ShellViewModel viewModel) => _updateNotificationsPath.Invoke(viewModel, Unit.Default);

        public Task FtpIsInvalidAsync(ViewModels.ShellViewModel viewModel, FtpIsInvalidModel model) => _ftpIsInvalidPath.Invoke(viewModel, model);
    }
}
