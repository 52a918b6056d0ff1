/*
 * Recognizes ANT responses from heart-rate sensors and builds a device object for each one. The
 * handler's CanHandle filter accepts only extended data responses whose device type is 120, and
 * CreateDevice wraps each accepted sensor in an AntHeartRateDevice. That device passes every data
 * payload to a page handler, which calls back with heart rate, manufacturer, model and battery
 * values. Heart rate is pushed to a subject that forwards each update to the DeviceController once
 * SubscribeToSubjects has been enumerated.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.LegacyPages;
using ElneTia.Shared.Logging;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;
using static ElneTia.Devices.Client.DeviceController;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class HeartRateHandler : AbstractAntHandler
    {
        #region Overrides of AbstractAntHandler

        public override bool CanHandle(AntResponse response)
        {
            var extendedResponse = response as IExtendedAntResponse;
            if (extendedResponse == null) return false;
            // The device type is tested before the response kind, so an extended response from any
            // other device type is rejected whatever kind it is.
            if (extendedResponse.AntChannelId.DeviceTypeId != 120) return false;
            return response is IDataAntResponse;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new AntHeartRateDevice(sharedParams, id);
        }

        #endregion
    }

    public class AntHeartRateDevice : AbstractAntNonAndroidDevice, IHeartRateDevice
    {
        /// <summary>
        /// Plain Subject with no replay, so a subscriber only sees heart-rate values published
        /// after it subscribes.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>> _heartRateUpdatedSubject = new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();
        private readonly HeartrateDevicePagesHandler _pageHandler;

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => _heartRateUpdatedSubject;

        public AntHeartRateDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Heart Rate", SensorType.HeartRate, DeviceCategory.HeartRate, false)
        {
            // The page handler gets callbacks rather than the device itself: heart rate goes
            // through UpdateHeartRate, while manufacturer, model and battery values go straight
            // into the base-class subjects.
            _pageHandler = new HeartrateDevicePagesHandler(UpdateHeartRate, _manufacturerIdSubject.OnNext, _modelIdSubject.OnNext, BatteryLevelSubject.OnNext);
        }

        #region Overrides of AbstractAntNonAndroidDevice

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Send updates to the DeviceController so that it can notify the application of the change.
            yield return HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate);
        }

        public override ushort Period => 8070;

        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForLegacyAntProductIdentificationInSeconds;

        /// <summary>
        /// The response object is not used; decoding depends only on the payload bytes handed to
        /// the page handler.
        /// </summary>
        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            _pageHandler.HandlePage(dataPayload);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null reading is passed through as is, wrapped in an update tagged with this device.
        /// </summary>
        private void UpdateHeartRate(int? hr)
        {
            _heartRateUpdatedSubject.OnNext(GenerateHeartRateUpdate(this, hr));
        }

        #endregion
    }
}
