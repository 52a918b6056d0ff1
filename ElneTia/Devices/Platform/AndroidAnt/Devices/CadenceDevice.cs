/*
 * A cadence sensor device that publishes cadence readings, possibly null, as updates on a subject
 * and forwards them to the DeviceController once its subscriptions are set up.
 */
namespace ElneTia.Devices.Platform.AndroidAnt.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using ElneTia.Devices.Client;
    using ElneTia.Devices.Client.Interfaces;
    using ElneTia.Devices.Client.Interfaces.Devices;
    using ElneTia.Devices.Client.Interfaces.Enum;
    using ElneTia.Shared.Services.Interfaces.Enums;

    public class CadenceDevice : AbstractAntAndroidDevice, ICadenceDevice
    {
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        public CadenceDevice(
            SharedCreationParameters sharedParameters,
            IdentityArgs identityArgs)
            : base(sharedParameters, identityArgs, SensorType.Cadence, DeviceCategory.Cadence)
        {
        }

        public void UpdateCadence(int? cadence)
        {
            // Each call emits exactly one update built by DeviceController.GenerateCadenceUpdate;
            // a null cadence is passed through unchanged.
            _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The single returned subscription sends every cadence update to
            // deviceController.SendDeviceCadenceUpdate.
            return new List<IDisposable>
            {
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
            };
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;

        /// <summary>
        /// Replaces the inherited identification timeout with the legacy ANT constant.
        /// </summary>
        public override int ProductIdentificationTimeoutInSeconds =>
            Constants.TimeoutForLegacyAntProductIdentificationInSeconds;
    }
}
