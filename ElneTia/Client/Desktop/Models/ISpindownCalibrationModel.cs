/*
 * Exposes spindown calibration for a device: its state, a nullable current speed, a ready speed, a
 * start call, and observables for completed or failed results.
 */
using System;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Desktop.Models {
    public interface ISpindownCalibrationModel : IDisposable {
        IObservable<SpindownResultModel> CalibrationCompleted { get; }

        IObservable<SpindownResultModel> CalibrationFailure { get; }

        DeviceState State { get; }

        double? Speed { get; }

        double ReadySpeed { get; }

        bool IsRequestingCalibration { get; }

        void StartCalibration();
    }
}
