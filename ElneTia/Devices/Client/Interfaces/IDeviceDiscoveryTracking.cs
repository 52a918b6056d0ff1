/*
 * Tracks currently discovered devices: DoDeviceDiscovered and DoDeviceLost take a device, and
 * changes are observed through DeviceDiscovered, DeviceLost and the combined
 * DeviceDiscoveredOrLost.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceDiscoveryTracking
    {
        IEnumerable<IDevice> DiscoveredDevices { get; }

        bool IsDeviceDiscovered(IDevice device);

        IObservable<DiscoveredDevicesChangedEvent> DeviceDiscoveredOrLost { get; }

        IObservable<IDevice> DeviceDiscovered { get; }

        IObservable<IDevice> DeviceLost { get; }

        void DoDeviceDiscovered(IDevice device);

        /// <summary>
        /// reason defaults to null, so callers may omit it.
        /// </summary>
        void DoDeviceLost(IDevice device, string reason = null);

        void HideLowerPrecedenceDevices(IDevice device);
    }
}
