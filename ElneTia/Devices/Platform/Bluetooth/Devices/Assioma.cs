/*
 * Power meter device that also reads the sensor location characteristic and uses the reported
 * location to set DoublePower. The location arrives through an observable subscribed in the
 * constructor, so the flag can change at any time after construction.
 */
using System;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class Assioma : CyclingPower
    {
        private readonly SensorLocationCharacteristic _sensorLocationCharacteristic = new SensorLocationCharacteristic();
        public Assioma(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, SensorType sensorType, 
            DeviceCategory deviceCategory, bool doublePower, IDeviceScheduler deviceScheduler) : base(deviceId, name, advertisingName, deviceService, hardwareConnector, sensorType, 
            deviceCategory, doublePower, deviceScheduler)
        {
            Characteristics.Add(_sensorLocationCharacteristic);

            _sensorLocationCharacteristic.SensorLocationReceived.Subscribe(loc =>
            {
                // Left pedal sets DoublePower true and right pedal sets it false. Any other
                // location leaves the current value, from the constructor or an earlier report, in
                // place.
                if (loc == SensorLocation.LeftPedal)
                {
                    DoublePower = true;
                }
                else if (loc == SensorLocation.RightPedal)
                {
                    DoublePower = false;
                }
            });
        }
    }
}
