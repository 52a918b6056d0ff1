/*
 * Opens a ride history entry in the modal region. The single path shows RideHistoryViewModel again
 * and gives it the calling view model's own Model, so the modal displays the same ride data as its
 * source.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class RideHistoryNavigation : NavigationModule<RideHistoryViewModel>
	{
		private readonly IPathInvokable<RideHistoryViewModel, Unit> _path;
		
		public RideHistoryNavigation(IAccessor accessor) : base(accessor)
		{
			_path = As()
				.Show<RideHistoryViewModel>()
				.In(RegionNames.Modal)
				.WithModel((viewModel, _) => viewModel.Model);
		}

		public Task NavigateToRideAsync(RideHistoryViewModel viewModel)
		{
			return _path.Invoke(viewModel, Unit.Default);
		}
	}
}
