/*
 * Device that publishes cadence as nullable int values, each paired with the reporting device.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface ICadenceDevice : IDevice
    {
        IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated { get; }
    }
}
