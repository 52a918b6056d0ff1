/*
 * From the profile view, either ends the current ride or opens the subscription view in the modal
 * region. Each uses a path built once in the constructor.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Navigation
{
	public class ProfileNavigation : NavigationModule<ProfileViewModel>, IProfileNavigation
	{
		private readonly IPathInvokable<ProfileViewModel, Unit> _endRidePath;
		private readonly IPathInvokable<ProfileViewModel, Unit> _subscriptionPath;
		
		public ProfileNavigation(IAccessor accessor) : base(accessor)
		{
			// Reuses the ride view in the ride region, reading RideModelCache.Current when the
			// factory runs, and applies a 0.2-second Delay. In the OnNavigatedAwait callback it
			// awaits the target's EndWorkout with AppState.Profile, so the workout is ended
			// through the ride view itself.
			_endRidePath = As()
				.Show<RideViewModel>()
				.In(RegionNames.Ride)
				.ReuseIfExists(true)
				.WithModel(() => RideModelCache.Current)
				.Delay(TimeSpan.FromSeconds(0.2))
				.OnNavigatedAwait(async (_, targetViewModel) =>
				{
					await targetViewModel.EndWorkout.Execute(AppState.Profile);
				});
			
			_subscriptionPath = As()
				.Show<SubscriptionViewModel>()
				.In(RegionNames.Modal)
				.WithModel(() => new object());
		}

		public Task EndRideAsync(ProfileViewModel viewModel)
		{
			return _endRidePath.Invoke(viewModel, Unit.Default);
		}

		public Task ViewSubscriptionAsync(ProfileViewModel viewModel)
		{
			return _subscriptionPath.Invoke(viewModel, Unit.Default);
		}
	}
}
