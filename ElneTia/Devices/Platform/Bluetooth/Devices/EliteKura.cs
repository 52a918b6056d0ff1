/*
 * Wraps a Bluetooth power trainer that reports power through a cycling power measurement, and
 * speed and cadence through a separate speed/cadence measurement, re-publishing each reading on
 * the base class's subjects. Both measurements are built with the same adjusted wheel
 * circumference, and SetWheelCircumference keeps the speed/cadence one in step with later changes.
 * SubscribeToSubjects then forwards power, cadence and speed to a DeviceController.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class EliteKura : AbstractCyclingPower, ICadenceDevice, IOptionalCadenceOnlyDevice, IPowerDevice
    {
        /// <summary>
        /// Kept as a field so SetWheelCircumference can reach it later, since power has its own
        /// base property.
        /// </summary>
        private readonly CyclingSpeedCadenceMeasurement _speedCadenceMeasurement;
        public bool OutputCadenceOnly { get; set; }

        public EliteKura(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
            : base(deviceId, name, advertisingName, deviceService, hardwareConnector, SensorType.KickrTrainer, DeviceCategory.Power, deviceScheduler)
        {
            // The default circumference is divided by 3.43 before use, so a value of 6.86 becomes
            // 2.0 for both measurements.
            var circumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
            CyclingPowerMeasurement = new CyclingPowerMeasurement(circumference);
            // Negative power readings are reported as 0, while zero and positive values pass
            // through unchanged.
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power > 0 ? power : 0)));

            var speedCadenceMeasurement = _speedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(circumference);
            speedCadenceMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            speedCadenceMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                speedCadenceMeasurement
            };

            WheelCircumference = circumference;
        }

        public override void SetWheelCircumference(double value)
        {
            // The adjusted value goes to the base, and the property is read back afterwards so the
            // speed/cadence measurement gets exactly what the base stored.
            base.SetWheelCircumference(GetAdjustedCircumference(value));
            _speedCadenceMeasurement.WheelCircumference = WheelCircumference;
        }

        private static double GetAdjustedCircumference(double circumference)
        {
            return circumference / 3.43;
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // As an iterator, each subscription is made only when the caller enumerates to it, and
            // the caller owns the returned handles.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
    }
}
