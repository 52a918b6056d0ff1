/*
 * Extends spindown calibration with a nullable spindown time and a settable pro-flywheel flag,
 * each paired with a change stream, plus separate streams for kinetic spindown results and
 * failures.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IKineticSpindownCalibratable : ISpindownCalibratable
    {
        float? SpindownTime { get; }
        IObservable<float?> SpindownTimeChanged { get; }
        bool HasProFlywheel { get; set; }
        IObservable<bool> HasProFlywheelChanged { get; }

        IObservable<IKineticSpindownResult> KineticSpindownCompleted { get; }
        IObservable<IKineticSpindownResult> KineticSpindownFailure { get; }
    }
}
