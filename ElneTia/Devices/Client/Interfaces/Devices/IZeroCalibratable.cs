/*
 * Offset-calibratable device that reports its auto-zero status, publishes zero calibration results
 * on completion and failure streams, and has a settable calibration-unavailable flag.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IZeroCalibratable : IOffsetCalibratable 
    {
        AutoZeroStatus AutoZeroStatus { get; }
        IObservable<IZeroCalibrationResult> ZeroCalibrationCompleted { get; }
        IObservable<IZeroCalibrationResult> ZeroCalibrationFailure { get; }
        bool CalibrationUnavaliable { get; set; }
    }
}
