/*
 * Adapter contract that starts discovery, publishes discovered devices through an observable,
 * connects devices, and reports disconnection as a bool.
 */
using System;

namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    public interface IBluetoothAdapter
    {
        void ConnectDevice(AbstractBluetoothDevice device);
        bool DisconnectDevice(AbstractBluetoothDevice device);
        void StartDiscovery();
        IObservable<AbstractBluetoothDevice> DeviceDiscovered { get; }
    }
}
