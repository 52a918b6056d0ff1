/*
 * A device detector that can also build an AbstractBluetoothDevice from an id, advertising data,
 * device service and hardware adapter.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public interface IBluetoothDeviceFactory : IDeviceDetector
    {
        AbstractBluetoothDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluetoothAdapter hardwareAdapter);
    }
}
