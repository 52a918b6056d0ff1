/*
 * Simulates a power-only sensor that republishes its Power value every 100 ms as an update built
 * by DeviceController.GeneratePowerUpdate. The stream reaches a controller only through
 * SubscribeToSubjects. The static Discover creates a device with id "12345" and reports it to
 * discovery tracking.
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
    public class PowerDevice : MockAbstractDevice, IPowerDevice
    {
        public string SourceString => "test";

        /// <summary>
        /// Declared as int but sent as the int? the update expects, so the sent value is never null
        /// here; it defaults to 70.
        /// </summary>
        public int Power { get; set; } = 70;

        public override string FriendlyId { get; } = "12345";

        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerUpdated = new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        public PowerDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler, string friendlyId) : base(friendlyId, deviceService, friendlyId, networkType, SensorType.CyclingPower, DeviceCategory.Power, deviceScheduler)
        {
            // Replaces the "12345" initializer value with the constructor argument.
            FriendlyId = friendlyId;
            Observable.Interval(TimeSpan.FromSeconds(.1))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ =>
                {
                    _powerUpdated.OnNext(DeviceController.GeneratePowerUpdate(this, Power));
                });
        }

        public static PowerDevice Discover(DeviceService deviceService, IDeviceScheduler deviceScheduler, IDeviceDiscoveryTracking deviceDiscoveryTracking, NetworkType networkType = NetworkType.Btle)
        {
            var view = new PowerDevice(deviceService, networkType, deviceScheduler, "12345");
            deviceDiscoveryTracking.DoDeviceDiscovered(view);
            return view;
        }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerUpdated;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Being an iterator, this subscribes only when the returned sequence is enumerated,
            // and each enumeration creates a fresh subscription.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
        }
    }
}
