/*
 * Starts pairing from an IDeviceInformation, publishes the device being searched for, and stops
 * pairing for a given model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceLifecycleController
    {
        void PairDevice(IDeviceInformation deviceInformation);

        IObservable<IDeviceInformation> SearchingForDevice { get; }

        void StopParing(IDeviceInformation model);
    }
}
