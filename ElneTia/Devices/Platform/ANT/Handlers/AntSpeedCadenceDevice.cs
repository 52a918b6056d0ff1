/*
 * Represents a combined speed and cadence sensor built on AbstractAntNonAndroidDevice. Raw page
 * payloads go to a SpeedAndCadenceDevicePageHandler, which calls back with cadence and speed
 * values. Those values are wrapped as device updates and pushed through two subjects.
 * SubscribeToSubjects then links both streams to a data monitor and to the device controller. The
 * handler reads the wheel circumference each time it needs it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.LegacyPages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class AntSpeedCadenceDevice : AbstractAntNonAndroidDevice, ISpeedDevice, IHasWheelCircumference, ICadenceDevice
    {
        /// <summary>
        /// These are plain subjects, so a value pushed before anyone subscribes is not replayed to
        /// later subscribers.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
        private readonly IActionTracker _actionTracker;
        private readonly SpeedAndCadenceDevicePageHandler _pageHandler;

        public AntSpeedCadenceDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Speed/Cadence", SensorType.SpeedCadence, DeviceCategory.SpeedCadence, false)
        {
            _actionTracker = sharedParams.ActionTracker;
            // The default circumference is set before the page handler is built, so the handler
            // never sees an unset value.
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
            // The circumference is passed as a getter, so a later change to WheelCircumference
            // takes effect on the next page without rebuilding the handler.
            _pageHandler = new SpeedAndCadenceDevicePageHandler(_deviceScheduler, () => WheelCircumference, cadence => _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)), speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The monitor is assigned first. The next two subscriptions read DeviceDataMonitor
            // only when the enumerator reaches them, so this order must stay.
            yield return DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);
            yield return SpeedUpdated.Subscribe(DeviceDataMonitor.Updated);
            yield return CadenceUpdated.Subscribe(DeviceDataMonitor.Updated);

            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }

        public override ushort Period => 8086;

        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForUnsupportedDeviceIdentificationInSeconds;

        /// <summary>
        /// Only the payload is used; the response object is ignored.
        /// </summary>
        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            _pageHandler.HandlePage(dataPayload);
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;
        public double WheelCircumference { get; set; }
    }
}
