/*
 * Device that publishes heart rate as nullable int values, each paired with the reporting device.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IHeartRateDevice : IDevice
    {
        IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated { get; }
    }
}
