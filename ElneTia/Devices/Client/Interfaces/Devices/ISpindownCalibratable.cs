/*
 * Offset- and speed-calibratable device whose RequestSpindown returns a stream of updates;
 * outcomes arrive on separate completed and failure streams, and CancelSpindown takes no
 * arguments.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ISpindownCalibratable : IOffsetCalibratable, ISpeedCalibratable {
        IObservable<ISpindownResult> SpindownCompleted { get; }
        IObservable<ISpindownResult> SpindownFailure { get; }
        IObservable<ISpindownUpdate> RequestSpindown();
        void CancelSpindown();
    }
}
