/*
 * Models a Wattbike as a BLE power device whose cycling power and cycling speed cadence
 * characteristics feed the base class's power, speed and cadence subjects. Both characteristics
 * are built from the current wheel circumference. SubscribeToSubjects relays the three streams to
 * a device controller.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class WattBike : AbstractCyclingPower, IOptionalCadenceOnlyDevice
    {
        /// <summary>
        /// Kept as a field so SetWheelCircumference can reach it after construction.
        /// </summary>
        private readonly CyclingSpeedCadenceMeasurement _cyclingSpeedCadenceMeasurement;

        public WattBike(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler) : base(deviceId, name, deviceService, hardwareConnector, 
            SensorType.Power, DeviceCategory.Power, deviceScheduler)
        {
            // Both measurements take the circumference at construction; SetWheelCircumference keeps
            // them in step.
            CyclingPowerMeasurement = new CyclingPowerMeasurement(WheelCircumference);
            // Each power reading is wrapped with this device as source before it reaches
            // PowerUpdatedSubject.
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power =>
                PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power)));

            var cyclingSpeedCadenceMeasurement = _cyclingSpeedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(WheelCircumference);
            // Speed and cadence both come from the same speed cadence characteristic.
            cyclingSpeedCadenceMeasurement.SpeedUpdated.Subscribe(speed =>
                SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));

            cyclingSpeedCadenceMeasurement.CadenceUpdated.Subscribe(cadence =>
                CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                cyclingSpeedCadenceMeasurement
            };
        }

        /// <summary>
        /// The base is updated first, then the speed cadence measurement.
        /// </summary>
        public override void SetWheelCircumference(double value)
        {
            base.SetWheelCircumference(value);
            _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
        }

        /// <summary>
        /// A lazy iterator, so the three subscriptions are made only when the caller enumerates the
        /// result.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Plain auto-property that implements IOptionalCadenceOnlyDevice.
        /// </summary>
        public bool OutputCadenceOnly { get; set; }
    }
}
