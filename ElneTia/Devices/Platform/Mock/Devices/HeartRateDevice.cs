/*
 * Simulates a heart rate sensor for the mock platform. Ten times a second it wraps the current
 * HeartRate value, 70 by default, in a device update and pushes it through a subject.
 * SubscribeToSubjects hands that stream to a DeviceController, which receives each update through
 * SendDeviceHeartRateUpdate. Discover builds a device and announces it to discovery tracking in
 * one step.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Devices.Platform.Mock.Devices
{
    public class HeartRateDevice : MockAbstractDevice, IHeartRateDevice
    {
        public int HeartRate { get; set; } = 70;
        public override string FriendlyId { get; } = "12345";

        public HeartRateDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler,
            string friendlyId) :
            base(friendlyId,
                deviceService,
                friendlyId,
                networkType,
                SensorType.HR,
                DeviceCategory.HeartRate,
                deviceScheduler
            )
        {
            // Replaces the "12345" initializer with the given id, which is also passed to the base
            // as both id and name.
            FriendlyId = friendlyId;


            // HeartRate is read on every tick, so setting it changes the next update, at most
            // about 100 ms later.
            Observable.Interval(TimeSpan.FromSeconds(0.1)).ObserveOn(Scheduler.Immediate).Subscribe(_ =>
            {
                _heartRateUpdated.OnNext(DeviceController.GenerateHeartRateUpdate(this, HeartRate));
            });
        }

        /// <summary>
        /// Defaults to a Btle device with id "12345" when the caller gives neither value.
        /// </summary>
        public static HeartRateDevice Discover(DeviceService deviceService, IDeviceScheduler deviceScheduler,
            IDeviceDiscoveryTracking deviceSDeviceDiscoveryTracking, NetworkType networkType = NetworkType.Btle, string friendlyId = "12345")
        {
            var device = new HeartRateDevice(deviceService, networkType, deviceScheduler, friendlyId);

            // The device is fully built, with its update timer already running, before discovery
            // tracking is told about it. Only then is it returned to the caller.
            deviceSDeviceDiscoveryTracking.DoDeviceDiscovered(device);

            return device;
        }

        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>>
            _heartRateUpdated =
                new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => _heartRateUpdated;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate);
        }
    }
}
