/*
 * Opens a spindown calibration dialog in the modal region for the device behind a DeviceViewModel.
 * SpindownCalibrateAsync sends a PowerBeamDevice to the PowerBeamPro calibration view. Every other
 * device goes to SpindownViewModel, whose model is picked inside the path by the device type. Each
 * calibration model is built from the accessor and the view model's Model.
 */
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.Bluegiga.Devices;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class DeviceNavigation : NavigationModule<DeviceViewModel>
    {
        private readonly IPathInvokable<DeviceViewModel, Unit> _spindownCalibratePath;
        private readonly IPathInvokable<DeviceViewModel, Unit> _pbpSpindownCalibratePath;

        public DeviceNavigation(IAccessor accessor) : base(accessor)
        {
            // The second lambda argument is not used; only the view model's Model feeds the
            // calibration model.
            _pbpSpindownCalibratePath = As()
                .Show<PowerBeamProCalibrationViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel((viewModel, device) => new PowerBeamProCalibrationModel(accessor, viewModel.Model));

            _spindownCalibratePath = As()
                .Show<SpindownViewModel>()
                .ByItself()
                .In(RegionNames.Modal)
                .WithModel((viewModel, _) =>
                {
                    // An InRideTwo gets its own spindown model. Every other device reaching this
                    // path gets the general SpindownCalibrationModel.
                    if (viewModel.Model.Device is InRideTwo)
                    {
                        return new InRideTwoSpindownModel(accessor, viewModel.Model);
                    }

                    return new SpindownCalibrationModel(accessor, viewModel.Model);
                });
        }

        public Task SpindownCalibrateAsync(DeviceViewModel viewModel)
        {
            // This check runs before the spindown path, so an InRideTwo or any other non-PowerBeam
            // device lands in _spindownCalibratePath.
            if (viewModel.Model.Device is PowerBeamDevice)
            {
                return _pbpSpindownCalibratePath.Invoke(viewModel, Unit.Default);
            }
            else
            {
                return _spindownCalibratePath.Invoke(viewModel, Unit.Default);
            }
        }
    }
}
