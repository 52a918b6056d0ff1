/*
 * Exposes a roller trainer as a power, speed and cadence device over a Bluegiga adapter, with
 * every circumference it uses first divided by 3.43. The constructor builds a power measurement
 * and a speed/cadence measurement, both using the scaled circumference. It pushes their values
 * into the device's update subjects. SubscribeToSubjects later forwards those three streams to a
 * controller. SetWheelCircumference keeps the base value and the speed/cadence characteristic on
 * the same scaled circumference.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class EliteKura : AbstractCyclingPower, ICadenceDevice, IOptionalCadenceOnlyDevice
    {
        private readonly CyclingSpeedCadenceMeasurement _speedCadenceMeasurement;
        public bool OutputCadenceOnly { get; set; }

        public EliteKura(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, IDeviceScheduler deviceScheduler) :
            base(deviceId, name, deviceService, hardwareConnector, SensorType.CyclingPower, DeviceCategory.Power, deviceScheduler)
        {
            var wheelCircumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
            CyclingPowerMeasurement = new CyclingPowerMeasurement(wheelCircumference, false);
            // Negative power is published as zero, so a reading of -15 goes out as 0.
            CyclingPowerMeasurement.PowerUpdated.Subscribe(power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power > 0 ? power : 0)));
            // Kept in a field so SetWheelCircumference can update its circumference after
            // construction.
            var speedCadenceMeasurement = _speedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(wheelCircumference);
            speedCadenceMeasurement.SpeedUpdated.Subscribe(speed => SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            speedCadenceMeasurement.CadenceUpdated.Subscribe(cadence => CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            Characteristics = new List<ICharacteristic>
            {
                CyclingPowerMeasurement,
                speedCadenceMeasurement
            };

            WheelCircumference = wheelCircumference;
        }

        public override void SetWheelCircumference(double value)
        {
            // Base is set first because the next line reads the stored WheelCircumference back.
            // For example, passing 2096 stores about 611.1 in both places.
            base.SetWheelCircumference(GetAdjustedCircumference(value));
            _speedCadenceMeasurement.WheelCircumference = WheelCircumference;
        }

        /// <summary>
        /// Divides by 3.43, so 2105 becomes about 613.7. Both the constructor default and every
        /// later setting pass through here.
        /// </summary>
        private static double GetAdjustedCircumference(double circumference)
        {
            // Kura constants
            return circumference / 3.43;
        }

        /// <summary>
        /// Yields one subscription per stream: power, then cadence, then speed.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }
    }
}
