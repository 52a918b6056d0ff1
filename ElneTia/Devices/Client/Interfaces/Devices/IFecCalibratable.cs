/*
 * Adds FEC completion and failure streams, carrying IFecCalibrationResult, to spindown and offset
 * calibration.
 */
using System;


namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IFecCalibratable : ISpindownCalibratable, IOffsetCalibratable
    {
        IObservable<IFecCalibrationResult> FecCalibrationCompleted { get; }

        IObservable<IFecCalibrationResult> FecCalibrationFailure { get; }
    }
}
