/*
 * Represents a bike that reports power through a cycling power measurement and reports speed and
 * cadence through a speed-cadence measurement, relaying each reading into the base class's update
 * subjects. SubscribeToSubjects connects those streams to a DeviceController. Any state other than
 * Connected pushes null updates so listeners drop stale values.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class WattBike : AbstractCyclingPower, IOptionalCadenceOnlyDevice
    {
        private readonly CyclingSpeedCadenceMeasurement _cyclingSpeedCadenceMeasurement;

        public WattBike(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler) : base(deviceId, name, advertisingName, deviceService, hardwareConnector, SensorType.Strength, DeviceCategory.Power, deviceScheduler)
        {
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference, false);
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => { PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)); });

            // The speed-cadence measurement is kept in a field so SetWheelCircumference can update
            // it later; it starts from the circumference value held at construction.
            var cyclingSpeedCadenceMeasurement = _cyclingSpeedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(WheelCircumference);
            cyclingSpeedCadenceMeasurement.SpeedUpdated.Subscribe(speed => { SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)); });
            cyclingSpeedCadenceMeasurement.CadenceUpdated.Subscribe(cadence => { CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)); });
            Characteristics = new List<ICharacteristic>()
            {
                CyclingPowerMeasurement,
                cyclingSpeedCadenceMeasurement,
            };

            DeviceStateChanged.Subscribe(d =>
            {
                // This runs on every state change, so each change into a non-connected state sends
                // null power, cadence and speed updates, possibly more than once in a row.
                if (State != DeviceState.Connected)
                {
                    PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, null));
                    CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, null));
                    SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, null));
                }
            });
        }


        /// <summary>
        /// Keeps the speed-cadence measurement in step with the power measurement.
        /// </summary>
        public override void SetWheelCircumference(double value)
        {
            base.SetWheelCircumference(value);
            _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
        }

        /// <summary>
        /// Because this is an iterator, nothing subscribes until the caller enumerates the result;
        /// each yielded handle ends one of the three forwardings when disposed.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        public bool OutputCadenceOnly { get; set; }
    }
}
