/*
 * Represents an Android ANT speed-only sensor: UpdateSpeed converts metres per second to km/h,
 * wraps the value through DeviceController and publishes it, and SubscribeToSubjects forwards that
 * one stream to the controller.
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
    public class SpeedDevice : AbstractAntAndroidDevice, ISpeedDevice, IHasWheelCircumference
    {
        readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        readonly ISubject<double> _wheelCircumferenceChanged = new Subject<double>();
        /// <summary>
        /// Holds the shared default circumference until WheelCircumference is set.
        /// </summary>
        double _wheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;

        public SpeedDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs)
            : base(sharedParams, identityArgs, SensorType.Speed, DeviceCategory.Speed)
        {
        }

        public void UpdateSpeed(double? speedInMetersPerSecond)
        {
            // Published in any State, unlike SpeedCadenceDevice, which drops speed unless
            // Connected; a null speed stays null through the conversion.
            _speedUpdated.OnNext(DeviceController.GenerateSpeedUpdate(this, speedInMetersPerSecond?.MetersPerSecondToKmh()));
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The single returned subscription is the handle that ends forwarding when disposed.
            return new List<IDisposable>
            {
                SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate)
            };
        }

        public IObservable<double> WheelCircumferenceChanged => _wheelCircumferenceChanged;

        public double WheelCircumference
        {
            get => _wheelCircumference;
            set
            {
                // Emits on every assignment, even when the value did not change.
                _wheelCircumference = value;
                _wheelCircumferenceChanged.OnNext(value);
            }
        }

        /// <summary>
        /// Called on the main thread
        /// </summary>
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        /// <summary>
        /// Uses the legacy ANT product identification timeout rather than the unsupported-device
        /// one used by SpeedCadenceDevice.
        /// </summary>
        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForLegacyAntProductIdentificationInSeconds;
    }
}
