/*
 * Device discovery as shown to the user, with a combined stream that also reports transitions.
 * BlockTransitions returns an IDisposable that the caller keeps and later disposes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client.DualbandDetection.Detectors;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IUserFacingDeviceDiscovery
    {
        IEnumerable<IDevice> DiscoveredDevices { get; }

        bool IsDeviceDiscovered(IDevice device);

        IDisposable BlockTransitions();

        IObservable<DiscoveredDevicesChangedEvent> DeviceDiscoveredOrLostOrTransitioned { get; }

        IObservable<IDevice> DeviceDiscovered { get; }

        IObservable<IDevice> DeviceLost { get; }
    }
}
