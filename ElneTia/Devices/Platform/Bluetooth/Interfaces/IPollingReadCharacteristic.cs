/*
 * A characteristic that signals read requests through an observable and gets the device scheduler
 * when the device connects.
 */
using System;
using System.Reactive;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface IPollingReadCharacteristic : ICharacteristic
    {
        IObservable<Unit> ReadRequested { get; }
        void OnDeviceConnected(IDeviceScheduler deviceScheduler);
        void OnDeviceDisconnected();
    }
}
