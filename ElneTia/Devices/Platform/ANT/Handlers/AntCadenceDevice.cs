/*
 * Represents an ANT device that supplies only cadence. Raw data pages go to a legacy cadence page
 * handler, which calls back with cadence, manufacturer id, model id and battery level. Cadence
 * values are wrapped into device updates and pushed through a subject. Once a device controller is
 * attached, SubscribeToSubjects forwards that stream both to a data monitor and to the controller.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.LegacyPages;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    /// <summary>
    /// A device that only reports cadence
    /// </summary>
    public class AntCadenceDevice : AbstractAntNonAndroidDevice, ICadenceDevice
    {
        
        /// <summary>
        /// Plain subject with no replay: cadence pushed before SubscribeToSubjects has run reaches
        /// neither the monitor nor the controller.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdatedSubject;

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdatedSubject;

        private readonly CadenceDevicePagesHandler _pageHandler;
        private readonly IActionTracker _actionTracker;

        public AntCadenceDevice(SharedCreationParameters sharedParams, string id)
            : base(sharedParams, id, "Cadence", SensorType.Cadence, DeviceCategory.Cadence, false)
        {
            _actionTracker = sharedParams.ActionTracker;
            _cadenceUpdatedSubject = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
            // The page handler is the only caller of UpdateCadence. The other three callbacks feed
            // the base device's manufacturer, model and battery subjects.
            _pageHandler = new CadenceDevicePagesHandler(_deviceScheduler, UpdateCadence, _manufacturerIdSubject.OnNext, _modelIdSubject.OnNext, BatteryLevelSubject.OnNext);
        }

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // The monitor is created and stored when enumeration reaches this item, so it exists
            // before the next subscription hands it each update.
            yield return this.DeviceDataMonitor = new DeviceDataMonitor(this, _actionTracker);

            yield return CadenceUpdated.Subscribe(this.DeviceDataMonitor.Updated);
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }

        /// <summary>
        /// ANT periods count ticks of 1/32768 s, so 32768 / 8102 gives the stated rate.
        /// </summary>
        public override ushort Period => 8102; // ~4.04 Hz

        public override int ProductIdentificationTimeoutInSeconds => Constants.TimeoutForLegacyAntProductIdentificationInSeconds;

        public override void HandlePage(AntResponse antResponse, byte[] dataPayload)
        {
            this._pageHandler.HandlePage(dataPayload);
        }

        private void UpdateCadence(int? cadence)
        {
            _cadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence));
        }
    }
}
