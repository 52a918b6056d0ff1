/*
 * Models a Bluetooth speed and cadence sensor whose one measurement characteristic turns raw
 * readings into speed and cadence values using the current wheel circumference. Each value is
 * wrapped as a device update in a local subject, and reaches the device controller once
 * SubscribeToSubjects runs. The factory builds one with a fixed sensor type and category and a
 * fallback name.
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
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class SpeedCadence : AbstractBluetoothDevice, IRequiresWheelCircumference, ISpeedDevice, IHasWheelCircumference, ICadenceDevice
    {
        private readonly CyclingSpeedCadenceMeasurement _cyclingSpeedCadenceMeasurement;
        private double _wheelCircumference;
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        public static readonly byte[] SpeedCadenceMeasurementService = new byte[] { 0x16, 0x18 };
        public static readonly byte[] SpeedCadenceFeatures = new byte[] { 0x2A, 0x5C };

        public SpeedCadence(string id, DeviceService deviceService, IBluetoothAdapter hardwareConnector, string name, string advertisingName, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler)
            :base(id, deviceService, hardwareConnector, name, advertisingName, sensorType, deviceCategory, deviceScheduler)
        {
            // The measurement starts with the field's default circumference of 0. It must exist
            // before the default is assigned below, because the WheelCircumference setter writes
            // through to it and would throw while it is still null.
            _cyclingSpeedCadenceMeasurement = new CyclingSpeedCadenceMeasurement(WheelCircumference);
            // Each raw speed and cadence value is wrapped with this device as source and pushed to
            // the subjects exposed below.
            _cyclingSpeedCadenceMeasurement.SpeedUpdated.Subscribe(speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
            _cyclingSpeedCadenceMeasurement.CadenceUpdated.Subscribe(cadence => _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

            Characteristics = new List<ICharacteristic>
                                                         {
                                                             _cyclingSpeedCadenceMeasurement,
                                                         };
            // Going through the setter gives both the measurement and the backing field the
            // default value.
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
        }

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            // The setter keeps the measurement's circumference and the backing field in step; the
            // getter reads only the field.
            set
            {
                _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
                _wheelCircumference = value;
            }
        }

        /// <summary>
        /// Has the same effect as assigning the property, which also updates the measurement.
        /// </summary>
        public void SetWheelCircumference(double value)
        {
            _cyclingSpeedCadenceMeasurement.WheelCircumference = value;
            WheelCircumference = value;
        }

        /// <summary>
        /// The subscriptions are returned to the caller, which owns their disposal.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects( DeviceController deviceController )
        {
            yield return CadenceUpdated.Subscribe( deviceController.SendDeviceCadenceUpdate );
            yield return SpeedUpdated.Subscribe( deviceController.SendDeviceSpeedUpdate );
        }
    }

    [Preserve(AllMembers = true)]
    public class SpeedCadenceFactory : Platform.Blue.DeviceDetectors.SpeedCadenceDetector, IBluetoothDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;
        public SpeedCadenceFactory(IDeviceScheduler deviceScheduler)
        {
            this._deviceScheduler = deviceScheduler;
        }

        public AbstractBluetoothDevice Create(string id, Platform.Blue.AdvertisingData advertisingData, DeviceService deviceService, Platform.Bluetooth.Interfaces.IBluetoothAdapter hardwareConnector)
        {
            // A null advertised name falls back to "Speed/Cadence" for the display name only;
            // advertisingName is passed through as is, possibly null.
            return new SpeedCadence(id, deviceService, hardwareConnector, advertisingData.Name ?? "Speed/Cadence", advertisingData.Name, SensorType.SpeedCadence, DeviceCategory.SpeedCadence, _deviceScheduler);
        }
    }
}
