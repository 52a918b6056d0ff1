/*
 * Top-level device service that reports ANT, Bluegiga and Bluetooth support and availability,
 * starts discovery, and connects and disconnects devices. Devices are listed by connection state,
 * and DeviceConnecting, DeviceConnected, DeviceDisconnected, DeviceInterrupted and
 * DeviceStateChanged publish transitions. The Do* methods each take one device and are named after
 * a transition. It is IDisposable, so its owner must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceService : IDisposable
    {
        string Version { get; }

        IEnumerable<IDevice> ConnectingDevices { get; }

        IEnumerable<IDevice> InterruptedDevices { get;  }

        IEnumerable<IDevice> DisconnectingDevices { get; }

        IEnumerable<IDevice> ConnectedDevices { get; }

        IEnumerable<IDevice> DisconnectedDevices { get; }
        
        /// <summary>
        /// A bool stream, unlike the plain HasAntSupport flag.
        /// </summary>
        IObservable<bool> LegacyAntDeviceConnected { get; }
        
        bool HasAntSupport { get; }

        bool HasBluegigaSupport { get; }

        bool HasBluetoothSupport { get; }

        void DiscoverDevices();

        void DiscoverAntDevices();

        void ConnectDevice(IDevice device);

        void DisconnectDevice(IDevice device);

        void DisconnectAll();
        
        /// <summary>
        /// Selects AntPlus or Saris.
        /// </summary>
        void SetAntNetwork(AntNetworkType antNetwork);

        IObservable<IDevice> DeviceConnecting { get; }

        IObservable<IDevice> DeviceConnected { get; }

        IObservable<IDevice> DeviceDisconnected { get; }

        IObservable<IDevice> DeviceInterrupted { get; }

        IObservable<IDevice> DeviceStateChanged { get; }

        IObservable<bool> AntAvailable { get; }

        IObservable<bool> BluegigaAvailable { get; }

        IObservable<bool> BluetoothAvailable { get; }

        void DoDeviceConnecting(IDevice device);

        void DoDeviceConnected(IDevice device);

        void DoDeviceDisconnected(IDevice device);

        void DoDeviceDisconnecting(IDevice device);

        void DoDeviceInterrupted(IDevice device);
    }
}
