/*
 * Spindown-calibratable device that also publishes power-beam calibration results on separate
 * success and failure streams.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IPowerBeamCalibratable : ISpindownCalibratable
    {
        IObservable<IPowerBeamCalibrationResult> PowerBeamSpindownCompleted { get; }
        IObservable<IPowerBeamCalibrationResult> PowerBeamSpindownFailure { get; }
    }
}
