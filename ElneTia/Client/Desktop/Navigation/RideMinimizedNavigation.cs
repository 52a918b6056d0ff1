/*
 * Returns a minimized ride to the Ride region, either to resume it or to end it. Both paths show a
 * RideViewModel over the minimized view model's own Model. They apply the same fade rules: fade
 * out first if the cached ride is Full, then fade in if the shown ride is Minimal. Neither public
 * entry point does anything while the cached ride is closing.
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

namespace ElneTia.Client.Desktop.Navigation
{
	public class RideMinimizedNavigation : NavigationModule<RideMinimizedViewModel>
	{
        readonly IPathInvokable<RideMinimizedViewModel, Unit> _closeRidePath;
        readonly IPathInvokable<RideMinimizedViewModel, Unit> _returnToRidePath;

		public virtual async Task CloseRideAsync(RideMinimizedViewModel viewModel)
		{
		    // A null Current lets the close proceed; only a cached ride with IsClosing set blocks
		    // it.
		    if (!RideModelCache.Current?.IsClosing ?? true) {
		        await _closeRidePath.Invoke(viewModel, Unit.Default);
		    }
		}

		public virtual async Task ReturnToRideAsync(RideMinimizedViewModel viewModel)
	    {
	        if (!RideModelCache.Current?.IsClosing ?? true) {
	            await _returnToRidePath.Invoke(viewModel, Unit.Default);
	        }
	    }

		public ShellViewModel ShellViewModel => this.GetDependency<ShellViewModel>();

		public RideMinimizedNavigation(IAccessor accessor) 
            : base(accessor)
        {
            // The close path adds a 0.1-second Delay step before its navigated handlers.
            // EndWorkout runs last, after the fade-in has been awaited.
            _closeRidePath = As()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .WithModel((viewModel, _) => viewModel.Model)
                .Delay(TimeSpan.FromSeconds(0.1))
                .OnNavigatedAwait((_, targetViewModel) => OnNavigatedToRide(targetViewModel))
                .OnNavigatedAwait((viewModel, targetViewModel) => targetViewModel.EndWorkout.Execute(AppState.Unknown).ToTask());

            _returnToRidePath = As()
                .OnNavigatingAwait(OnNavigatingToRide)
                .Show<RideViewModel>()
                .In(RegionNames.Ride)
                .WithModel((viewModel, _) => viewModel.Model)
                .OnNavigatedAwait((_, targetViewModel) => OnNavigatedToRide(targetViewModel));
        }

        private async Task OnNavigatedToRide(RideViewModel viewModel)
        {
            if (RideViewMode.Minimal == viewModel.Mode)
            {
                await ShellViewModel.FadeIn.Execute();
            }
        }

        /// <summary>
        /// A null Current never equals Full, so nothing fades without a cached ride. IsMinimal is
        /// set only after the fade-out has finished.
        /// </summary>
        private async Task OnNavigatingToRide(RideMinimizedViewModel viewModel)
        {
            if (RideViewMode.Full == RideModelCache.Current?.Mode)
            {
                await ShellViewModel.FadeOut.Execute();
                ShellViewModel.IsMinimal = true;
            }
        }
	}
}
