/*
 * Adds a warm-up stage to spindown calibration for a PowerBeamDevice. It passes through the
 * device's elapsed-calibration stream and warm-up timer length, and gives a fixed warm-up speed
 * band in km/h.
 */
using System;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    public class PowerBeamProCalibrationModel : SpindownCalibrationModel
    {
        private PowerBeamDevice _powerBeamPro;
        public PowerBeamProCalibrationModel(IAccessor accessor, DeviceModel deviceModel) : base(accessor, deviceModel)
        {
            // The base constructor has already rejected devices that are not
            // ISpindownCalibratable, and this cast narrows the device further to the power beam
            // type.
            _powerBeamPro = deviceModel.Device as PowerBeamDevice;
        }

        public IObservable<double> CalibrationTimeElapsed => _powerBeamPro.CalibrationTimeElapsed;

        public double WarmupMinSpeed => 28.9682; // 18 mph in km/h

        public double WarmupMaxSpeed => 35.4056; // 22 mph in km/h

        public int WarmupTimeSeconds => _powerBeamPro.WarmUpTimerSeconds;
    }
}
