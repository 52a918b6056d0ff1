/*
 * Wraps a Bluetooth speed-and-cadence measurement characteristic, turning its raw speed and
 * cadence into device updates on two subjects, which are forwarded to a DeviceController once one
 * is attached. The wheel circumference is pushed into the characteristic whenever it changes, so
 * speed is computed from the current value.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class SpeedCadence : AbstractBluegigaDevice, IRequiresWheelCircumference, ISpeedDevice, ICadenceDevice
    {
        private readonly CyclingSpeedCadenceMeasurement _cyclingSpeedCadenceMeasurement;
        private double _wheelCircumference;

        public SpeedCadence(string id, DeviceService deviceService, IBluegigaAdapter hardwareConnector, string name, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler)
            : base(id, deviceService, hardwareConnector, name, sensorType, deviceCategory, deviceScheduler)
        {
            // At this point _wheelCircumference is still 0.0, so the characteristic starts with
            // zero; the assignment at the end of the constructor replaces it with the default.
            _cyclingSpeedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(WheelCircumference);
            _cyclingSpeedCadenceMeasurement.SpeedUpdated.Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            _cyclingSpeedCadenceMeasurement.CadenceUpdated.Subscribe(cadence => _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            Characteristics = new List<ICharacteristic>
            {
                _cyclingSpeedCadenceMeasurement
            };

            // The property setter also pushes the default into the characteristic created above.
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
        }

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            // The characteristic is updated before the field, keeping both in step.
            set
            {
                _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
                _wheelCircumference = value;
            }
        }

        public void SetWheelCircumference(double value)
        {
            _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
            WheelCircumference = value;
        }

        /// <summary>
        /// Cadence and speed updates go straight to the controller's send methods.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject =
            new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        public static readonly byte[] SpeedCadenceMeasurementService = {0x16, 0x18};
        public static readonly byte[] SpeedCadenceFeatures = {0x2a, 0x5c};
    }
}
