/*
 * Device with a wheel circumference that publishes nullable double speed updates.
 */
using System;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ISpeedDevice : IDevice, IHasWheelCircumference
    {
        IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated { get; }
    }
}
