/*
 * Base for devices that publish power, cadence and speed as observable updates. Each subclass
 * constructor creates the measurement characteristics, subscribes to their raw readings and pushes
 * them into the protected subjects, which the public observables expose read-only. The wheel
 * circumference is stored here and written through to the power measurement, and a subclass
 * overriding SetWheelCircumference can pass it on to further characteristics.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client;
using System.Reactive.Linq;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    /// <summary>
    /// Shared base for power devices that also report speed and cadence. Readings are published
    /// through the three subjects, which subclasses feed.
    /// </summary>
    public abstract class AbstractCyclingPower : AbstractBluetoothDevice, IPowerDevice, ICadenceDevice, ISpeedDevice, IRequiresWheelCircumference, IHasWheelCircumference
    {
        /// <summary>
        /// Subclasses call OnNext on these from their characteristic subscriptions, wrapping each
        /// reading through DeviceController so the update names this device.
        /// </summary>
        protected readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> PowerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
        protected readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        protected readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        /// <summary>
        /// Starts at 0, so a measurement built in a subclass constructor from WheelCircumference
        /// holds 0 until SetWheelCircumference runs.
        /// </summary>
        private double _wheelCircumference;

        protected AbstractCyclingPower(string deviceId, string name, string advertisingName, IDeviceService deviceService, IBluetoothAdapter hardwareConnector,
            SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler) : base(deviceId, deviceService, hardwareConnector, name, advertisingName,
            sensorType, deviceCategory, deviceScheduler)
        {
        }

        public string SourceString => Name;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            // Going through the virtual method lets an override such as WattBike's also update its
            // speed-cadence characteristic.
            set => SetWheelCircumference(value);
        }

        /// <summary>
        /// Assigned by each subclass constructor; SetWheelCircumference writes the circumference
        /// through to it.
        /// </summary>
        protected CyclingPowerMeasurement CyclingPowerMeasurement { get; set; }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => PowerUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => CadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;

        /// <summary>
        /// CyclingPowerMeasurement must already be set before this is called, or the assignment to
        /// it throws NullReferenceException.
        /// </summary>
        public virtual void SetWheelCircumference(double value)
        {
            _wheelCircumference = value;
            CyclingPowerMeasurement.WheelCircumference = value;
        }
    }
}
