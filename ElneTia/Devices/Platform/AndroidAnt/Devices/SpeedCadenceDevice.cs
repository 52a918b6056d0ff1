/*
 * Represents an Android ANT combined speed and cadence sensor. The platform calls UpdateSpeed and
 * UpdateCadence; each wraps its value with a DeviceController Generate method and pushes it on a
 * subject, and SubscribeToSubjects forwards both subjects to the controller's Send methods. Wheel
 * circumference is held locally and announced on every set.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Extensions;
using ElneTia.Devices.HAL.AndroidAnt;
using ReactiveUI;
using ElneTia.Shared.Services.Interfaces.Enums;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class SpeedCadenceDevice : AbstractAntAndroidDevice, ISpeedDevice, IHasWheelCircumference, ICadenceDevice
    {
        readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        readonly ISubject<double> _wheelCircumferenceChanged = new Subject<double>();
        /// <summary>
        /// Holds the shared default circumference until something assigns WheelCircumference.
        /// </summary>
        double _wheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

        public SpeedCadenceDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs) : base(sharedParams, identityArgs, SensorType.SpeedCadence, DeviceCategory.SpeedCadence)
        {
        }

        #region ISpeedDevice implementation

        public IObservable<double> WheelCircumferenceChanged => _wheelCircumferenceChanged;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set
            {
                // Emits on every assignment, including one that leaves the value unchanged.
                _wheelCircumference = value;
                _wheelCircumferenceChanged.OnNext(value);
            }
        }

        /// <summary>
        /// Called on main thread
        /// </summary>
        public void UpdateSpeed(double? speedInMetersPerSecond)
        {
            // Speed arrives in metres per second and is converted to km/h before wrapping, with a
            // null passing through as null. Values are dropped unless the device is Connected.
            if (State == DeviceState.Connected)
                _speedUpdated.OnNext(DeviceController.GenerateSpeedUpdate(this, speedInMetersPerSecond?.MetersPerSecondToKmh()));
        }

        /// <summary>
        /// Called on the main thread
        /// </summary>
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        #endregion

        #region ICadenceDevice implementation

        /// <summary>
        /// Called from main thread
        /// </summary>
        public void UpdateCadence(int? cadence)
        {
            // Unlike speed, cadence is published in any State.
            _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;

        #endregion

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Disposing the returned subscriptions ends forwarding of both streams to the
            // controller.
            return new List<IDisposable>
            {
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
                SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate),
            };
        }

        /// <summary>
        /// Uses the timeout constant for unsupported device identification, whereas SpeedDevice
        /// uses the legacy ANT one.
        /// </summary>
        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForUnsupportedDeviceIdentificationInSeconds;
    }
}
