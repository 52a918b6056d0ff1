/*
 * Adds Kickr completion and failure streams, carrying IKickrCalibrationResult, to spindown and
 * offset calibration.
 */
using System;


namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IKickrCalibratable : ISpindownCalibratable, IOffsetCalibratable
    {
        IObservable<IKickrCalibrationResult> KickrCalibrationCompleted { get; }

        IObservable<IKickrCalibrationResult> KickrCalibrationFailure { get; }
    }
}
