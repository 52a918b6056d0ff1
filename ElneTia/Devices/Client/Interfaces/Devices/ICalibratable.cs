/*
 * Calibration contract: Calibrate starts a run and CancelCalibration stops it, while
 * IsCalibratingChanged, CalibrationCompleted and CalibrationFailure report progress and outcome,
 * and LastCalibration gives a time.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ICalibratable : IDevice
    {
        bool IsCalibrating { get; }

        IObservable<bool> IsCalibratingChanged { get; }

        IObservable<ICalibrationResult> CalibrationCompleted { get; }

        IObservable<ICalibrationResult> CalibrationFailure { get; }

        void Calibrate();

        void CancelCalibration();

        DateTime LastCalibration { get; }

        /// <summary>
        /// Declared as bool?, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsCalibrationSupported { get; }

        IObservable<bool> IsCalibrationReady { get; }
    }
}
