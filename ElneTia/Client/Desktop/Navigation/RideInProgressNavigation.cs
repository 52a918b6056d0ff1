/*
 * Moves a ride-in-progress screen into the Ride region. The constructor builds three navigation
 * paths once: resume the cached ride, choose a video first, or start a new ride. ResumeAsync and
 * StartNewAsync reject a null view model, and a resume is skipped while the cached ride is
 * closing. Each path shows its target in the Ride region and then closes the source view model.
 * The resume path also fades the shell out beforehand when the cached ride is in Full mode. It
 * fades the shell back in afterwards when the shown ride is in Minimal mode.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class RideInProgressNavigation : NavigationModule<RideInProgressViewModel>, INavigatesToRide
	{
		private readonly IPathInvokable<RideInProgressViewModel, Unit> _resumePath;
		private readonly IPathInvokable<RideInProgressViewModel, Unit> _ridePath;
		private readonly IPathInvokable<RideInProgressViewModel, Unit> _rideVideoSelectPath;

		private IRideService _rideService;

		/// <summary>
		/// The ride service is resolved on first use and cached in _rideService. ShellViewModel, by
		/// contrast, is resolved again on every access.
		/// </summary>
		public IRideService RideService => _rideService ?? (_rideService = this.GetDependency<IRideService>());

		public ShellViewModel ShellViewModel => this.GetDependency<ShellViewModel>();

		public RideInProgressNavigation(IAccessor accessor)
            : base(accessor)
        {
            // Resuming hands the RideViewModel the RideModel already held by the source view model
            // instead of creating a new one. The source is closed only after the fade-in handler
            // has been awaited.
            _resumePath = As()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .WithModel((viewModel, _) => viewModel.Model.RideModel)
                .OnNavigatedAwait((_, targetViewModel) => OnNavigatedToRide(targetViewModel))
                .OnNavigated((viewModel, _) =>  viewModel.Close.ExecuteCommand(null) );
			// Before navigating, this path closes the current player through the ride service. The
			// selection screen gets the workout and the CreatePlayer factory so it can build the
			// player itself.
			_rideVideoSelectPath = As()
				.OnNavigatingAwait(_ => RideService.CloseCurrentPlayer())
				.Show<RideVideoSelectViewModel>()
				.In(RegionNames.Ride)
				.WithModel((viewModel, _) => new RideVideoSelectModel(viewModel.WorkoutModel, viewModel.CreatePlayer))
				.OnNavigated((viewModel, _) => viewModel.Close.ExecuteCommand(null));
			_ridePath = As()
                .OnNavigatingAwait(_ => RideService.CloseCurrentPlayer())
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .WithModel((viewModel, _) => CreateRideModel(viewModel))
                .OnNavigated((viewModel, targetViewModel) =>
                {
                    // Both flags are set to true so that the newly created player may start,
                    // including on its own.
                    targetViewModel.Model.Player.AllowStart = targetViewModel.Model.Player.AllowAutoStart = true;

                    // Closing the source is delayed 0.7 seconds and observed on the main thread
                    // scheduler, unlike the immediate close in the other two paths.
                    Observable.ObserveOn(Task.Delay(TimeSpan.FromSeconds(0.7)).ToObservable(), RxApp.MainThreadScheduler).Subscribe(_ => viewModel.Close.ExecuteCommand(null));
                });

        }

        public async Task ResumeAsync(RideInProgressViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // A null Current turns the condition into true through ?? true, so a resume proceeds
            // when no ride is cached. It is skipped only while the cached ride reports IsClosing.
            if (!RideModelCache.Current?.IsClosing ?? true) {
                await _resumePath.Invoke(viewModel, Unit.Default);
            }
        }

        public async Task StartNewAsync(RideInProgressViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
			
			// RequiresVideoSelection decides between the video-select path and the direct new-ride
			// path.
			await (this.RequiresVideoSelection(viewModel.WorkoutModel) ? _rideVideoSelectPath : _ridePath).Invoke(viewModel, Unit.Default);
		}

        private async Task OnNavigatedToRide(RideViewModel viewModel)
        {
            // The shell fades in only when the shown ride is in Minimal mode.
            if (RideViewMode.Minimal == viewModel.Mode)
            {
                await ShellViewModel.FadeIn.Execute();
            }
        }

        private async Task OnNavigatingToRide(RideInProgressViewModel viewModel)
        {
            // A null Current never equals Full, so no fade happens without a cached ride.
            // IsMinimal is set only after the fade-out is complete.
            if (RideViewMode.Full == RideModelCache.Current?.Mode)
            {
                await ShellViewModel.FadeOut.Execute();
                ShellViewModel.IsMinimal = true;
            }
        }
		
		/// <summary>
		/// A new RideModel is built by RideModelCache.CreateFor from a freshly created player.
		/// Video rides are switched to Video mode; any other ride keeps the mode CreateFor gave it.
		/// </summary>
		private RideModel CreateRideModel(RideInProgressViewModel viewModel)
		{
			var rideModel = RideModelCache.CreateFor(viewModel.CreatePlayer());
			if (viewModel.IsVideo)
			{
				rideModel.Mode = RideViewMode.Video;
			}

			return rideModel;
		}
    }
}
