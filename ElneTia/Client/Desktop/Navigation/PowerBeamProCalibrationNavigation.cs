/*
 * Wires calibration outcomes to notifications. The constructor registers on the view model's
 * CalibrationSuccess and CalibrationFailure members, and each shows its own view model in the
 * notification region with the model passed on unchanged.
 */
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
	public class PowerBeamProCalibrationNavigation : NavigationModule<PowerBeamProCalibrationViewModel>
	{
		public PowerBeamProCalibrationNavigation(IAccessor accessor) : base(accessor)
		{
			On(vm => vm.CalibrationSuccess)
				.Show<CalibrationSuccessViewModel>()
				.In(RegionNames.Notification)
				.WithModel((viewModel, model) => model);

			On(vm => vm.CalibrationFailure)
				.Show<CalibrationFailureViewModel>()
				.In(RegionNames.Notification)
				.WithModel((viewModel, model) => model);
		}
	}
}
