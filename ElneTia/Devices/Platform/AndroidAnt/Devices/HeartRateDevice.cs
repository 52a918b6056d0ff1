/*
 * Wraps an ANT heart-rate sensor on Android. UpdateHeartRate pushes each reading into a subject,
 * and SubscribeToSubjects forwards that subject to the device controller. The factory below claims
 * devices by their ANT device type.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.AndroidAnt;

namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    public class HeartRateDevice : AbstractAntAndroidDevice, IHeartRateDevice
    {
        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>> _heartRateUpdated =
            new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();

        public HeartRateDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs) : base(sharedParams,
            identityArgs, Shared.Services.Interfaces.Enums.SensorType.HR, DeviceCategory.HeartRate)
        {
        }

        public void UpdateHeartRate(int? heartRate)
        {
            // Published whatever the connection state; a null reading is handed to
            // GenerateHeartRateUpdate as it is.
            _heartRateUpdated.OnNext(DeviceController.GenerateHeartRateUpdate(this, heartRate));
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The one subscription forwards every heart-rate update to the controller and is
            // returned so the caller can dispose it.
            return new List<IDisposable>
            {
                HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate)
            };
        }

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => _heartRateUpdated;

        /// <summary>
        /// Uses the legacy ANT product identification timeout instead of the base value.
        /// </summary>
        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForLegacyAntProductIdentificationInSeconds;
    }

    /// <summary>
    ///     Factory class used to create instances of a heart rate device for Android ANT.
    /// </summary>
    public class HeartRateFactory : GenericDeviceFactory<HeartRateDevice>
    {
        /// <summary>
        ///     Public constructor for <see cref="HeartRateFactory" />.
        /// </summary>
        public HeartRateFactory(Func<string, IDictionary<string, object>, HeartRateDevice> factory) : base(
            "Heart Rate",
            factory)
        {
        }

        /// <inheritdoc />
        public override bool CanCreate(DeviceInfo deviceInfo)
        {
            // https://www.thisisant.com/developer/ant/ant-device-public-profiles/
            return deviceInfo.DeviceType == 120;
        }
    }
}
