/*
 * Simulates a combined power and cadence sensor. A timer fires every 100 ms and publishes the
 * current Cadence and Power values into two subjects, each wrapped by DeviceController's generator
 * methods. When the base class hands SubscribeToSubjects a controller, both streams are forwarded
 * to that controller's send methods. Changing Cadence or Power between ticks changes the next
 * published value.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Mock.Devices
{
    public class PowerAndCadenceDevice : MockAbstractDevice, ICadenceDevice, IOptionalCadenceOnlyDevice, IPowerDevice, IOffsetCalibratable
    {
        public string SourceString => "test";

        public int Cadence { get; set; } = 70;
        public int? Power { get; set; } = 70;

        /// <summary>
        /// The initializer supplies "12345" only until the constructor runs. Assigning FriendlyId
        /// there replaces it with the friendlyId argument, which a get-only auto-property allows
        /// inside a constructor.
        /// </summary>
        public override string FriendlyId { get; } = "12345";

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdated = new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
        private readonly ISubject<bool> _isCalibrationReadySubject = new Subject<bool>();
        private readonly ISubject<ICalibrationResult> _isCalibrationCompletedSubject = new Subject<ICalibrationResult>();
        /// <summary>
        /// Computed once at construction: one day before the local time at which the device was
        /// created.
        /// </summary>
        public DateTime LastCalibration { get; } = DateTime.Now.AddDays(-1);

        private readonly ISubject<int?> _offsetChangedSubject = new Subject<int?>();

        public PowerAndCadenceDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler, string friendlyId) : base(friendlyId, deviceService, friendlyId, networkType, SensorType.CyclingPower, DeviceCategory.Power, deviceScheduler)
        {
            FriendlyId = friendlyId;
            // Interval ticks on Rx's default scheduler, and ObserveOn(Scheduler.Immediate) runs
            // the handler on that same thread. The timer starts at construction, independent of
            // any controller. A Subject with no observers simply drops the values.
            Observable.Interval(TimeSpan.FromSeconds(.1))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ =>
                {
                    // Both values are read on each tick, so each update reflects whatever was set
                    // since the previous one.
                    _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, Cadence));
                    _powerUpdated.OnNext(DeviceController.GeneratePowerUpdate(this, Power));
                });
        }

        /// <summary>
        /// Builds a device with friendly id "12345", reports it to discovery tracking, and returns
        /// that same instance.
        /// </summary>
        public static PowerDevice Discover(DeviceService deviceService, IDeviceScheduler deviceScheduler, IDeviceDiscoveryTracking deviceDiscoveryTracking, NetworkType networkType = NetworkType.Btle)
        {
            var view = new PowerDevice(deviceService, networkType, deviceScheduler, "12345");
            deviceDiscoveryTracking.DoDeviceDiscovered(view);
            return view;
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdated;

        /// <summary>
        /// The list is built immediately, so both subscriptions exist as soon as this method
        /// returns. An iterator would instead subscribe only when enumerated.
        /// </summary>
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            return new List<IDisposable>()
            {
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
                PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate),
            };
        }

        public bool OutputCadenceOnly { get; set; } = false;

        public bool IsCalibrating { get; }
        public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;
        public IObservable<bool> IsCalibrationReady => _isCalibrationReadySubject;
        public IObservable<ICalibrationResult> CalibrationCompleted => _isCalibrationCompletedSubject;
        public IObservable<ICalibrationResult> CalibrationFailure => _isCalibrationCompletedSubject;
        public void Calibrate()
        {
            
        }

        public void CancelCalibration()
        {

        }

        public bool? IsCalibrationSupported => true;
        public int? Offset { get; set; }

        public IObservable<int?> OffsetChanged => _offsetChangedSubject;
    }
}
