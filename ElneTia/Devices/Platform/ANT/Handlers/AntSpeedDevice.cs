/*
 * Implements a speed sensor on the non-Android ANT path. Incoming data pages go to a page handler,
 * which turns them into speed values and into manufacturer, model and battery readings for the
 * base class subjects. Each speed value is wrapped by DeviceController.GenerateSpeedUpdate and
 * pushed through SpeedUpdated. Once subscribed, that stream feeds both the data monitor and the
 * device controller.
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
    public class AntSpeedDevice : AbstractAntNonAndroidDevice, ISpeedDevice, IHasWheelCircumference
    {
        private readonly SpeedDevicePagesHandler _pageHandler;
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdatedSubject;
        private readonly IActionTracker _actionTracker;

        public AntSpeedDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Speed", SensorType.Speed, DeviceCategory.Speed, false)
        {
            _actionTracker = sharedParams.ActionTracker;
            // Stays at the default until a caller sets WheelCircumference; the handler keeps
            // working with this value meanwhile.
            WheelCircumference = SpeedDeviceConstants.DefaultWheelCircumference;
            _speedUpdatedSubject = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();
            // The circumference is passed as a delegate rather than a number, so the handler reads
            // the property at call time and sees later changes without being rebuilt.
            _pageHandler = new SpeedDevicePagesHandler(_deviceScheduler, () => WheelCircumference, speed => _speedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)),
                _manufacturerIdSubject.OnNext, _modelIdSubject.OnNext, BatteryLevelSubject.OnNext);
        }

        /// <summary>
        /// DeviceDataMonitor is assigned by the first yield, so the later subscriptions must stay
        /// after it.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);
            yield return SpeedUpdated.Subscribe(DeviceDataMonitor.Updated);
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Settable at any time; because the page handler reads it through a delegate, a new value
        /// takes effect from the next page it handles.
        /// </summary>
        public double WheelCircumference { get; set; }
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdatedSubject;

        public override ushort Period
        {
            get { return 8118; }
        }

        public override int ProductIdentificationTimeoutInSeconds
        {
            get { return Constants.TimeoutForLegacyAntProductIdentificationInSeconds; }
        }

        /// <summary>
        /// The dataPayload argument is ignored; the payload is taken from the response, and
        /// non-data responses are dropped silently.
        /// </summary>
        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            if (antResponse is IDataAntResponse dataresponse)
            {
                _pageHandler.HandlePage(dataresponse.DataPayload);
            }
        }
    }
}
