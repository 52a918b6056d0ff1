/*
 * Abstract base for Bluegiga cycling power devices that also report cadence and speed. It owns
 * three subjects that subclasses push updates into, and exposes them read-only as PowerUpdated,
 * CadenceUpdated and SpeedUpdated. Wheel circumference is stored here and mirrored into the
 * CyclingPowerMeasurement that subclasses assign, which keeps the two values in step.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
	public abstract class AbstractCyclingPower : AbstractBluegigaDevice, IRequiresWheelCircumference, IPowerDevice, ICadenceDevice, ISpeedDevice, IHasWheelCircumference
	{
		protected readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> PowerUpdatedSubject = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
		protected readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
		protected readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

		protected AbstractCyclingPower(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler) : base(deviceId, deviceService, hardwareConnector, name, sensorType, deviceCategory, deviceScheduler)
		{
		}

		public string SourceString
		{
			get { return Name; }
		}

		/// <summary>
		/// A subclass must assign this before WheelCircumference is set. SetWheelCircumference
		/// writes through to it and would fail on null.
		/// </summary>
		protected CyclingPowerMeasurement CyclingPowerMeasurement { get; set; }

		double _wheelCircumference;
		public double WheelCircumference
		{
			get => _wheelCircumference;
			// The setter routes through the virtual method so that overrides see every change,
			// including changes made through this property.
			set => SetWheelCircumference(value);
		}

		/// <summary>
		/// Stores the value and forwards it to the measurement. For example, setting 2.1 leaves
		/// both WheelCircumference and CyclingPowerMeasurement.WheelCircumference at 2.1.
		/// </summary>
		public virtual void SetWheelCircumference(double value)
		{
			_wheelCircumference = value;
			CyclingPowerMeasurement.WheelCircumference = value;
		}

		/// <summary>
		/// Exposed as IObservable, so consumers can subscribe but cannot push values.
		/// </summary>
		public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => PowerUpdatedSubject;
		public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => CadenceUpdatedSubject;
		public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => SpeedUpdatedSubject;
	}
}
