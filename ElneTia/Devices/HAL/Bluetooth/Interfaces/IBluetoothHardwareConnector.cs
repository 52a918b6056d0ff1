/*
 * Bluetooth hardware access: an availability stream, start and stop discovery, connecting,
 * registering and disconnecting devices (disconnect returns a bool), a hook for when the device
 * page opens, and streams of advertising data that becomes ready or is lost.
 */
using System;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Blue;

namespace ElneTia.Devices.HAL.Bluetooth.Interfaces
{
    public interface IBluetoothHardwareConnector
    {
        void Initialize();
        IObservable<bool> IsAvailable { get; }
        void StartDiscovery();
        void StopDiscovery();
        void ConnectDevice(AbstractBluetoothDevice device);
        void OnOpenedDevicePage();
        bool DisconnectDevice(AbstractBluetoothDevice device);
        void RegisterDevice(AbstractBluetoothDevice device);
        IObservable<AdvertisingData> AdvertisingDataReady { get; }
        IObservable<AdvertisingData> AdvertisingDataLost { get; }
    }
}
