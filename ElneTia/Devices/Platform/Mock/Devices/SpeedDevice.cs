/*
 * Simulates a speed sensor whose published speed comes directly from Speed, or, once Rpm is set,
 * is derived from Rpm and WheelCircumference. A 100 ms timer pushes the result into a subject.
 * SubscribeToSubjects forwards that subject to the controller's speed method.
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
using ElneTia.Devices.Extensions;
using ElneTia.Devices.Platform.BLE.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Mock.Devices
{
    public class SpeedDevice : MockAbstractDevice, ISpeedDevice, IHasWheelCircumference, IRequiresWheelCircumference
    {
        /// <summary>
        /// Null by default, which makes the timer send Speed. Setting a value switches to the
        /// derived speed, and setting it back to null reverts to Speed.
        /// </summary>
        public int? Rpm { get; set; }
        public double Speed { get; set; } = 70;
        public double WheelCircumference { get; set; } = 2079.73;

        public override string FriendlyId { get; } = "12345";

        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        public SpeedDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler, string friendlyId) : base(friendlyId, deviceService, friendlyId, networkType, SensorType.CyclingSpeed, DeviceCategory.Speed, deviceScheduler)
        {
            FriendlyId = friendlyId;

            Observable.Interval(TimeSpan.FromSeconds(.1))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ =>
                {
                    // The pattern "is { } rpm" matches only a non-null Rpm and unwraps it. Both
                    // that value and the circumference are read fresh on each tick.
                    var speed = Rpm is { } rpm
                        ? rpm.CalculateSpeed(WheelCircumference)
                        : Speed;
                    _speedUpdated.OnNext(DeviceController.GenerateSpeedUpdate(this, speed));
                });
        }

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Subscribes lazily, only when the returned sequence is enumerated.
            yield return SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
        }

        /// <summary>
        /// Takes effect on the next tick, but changes the sent speed only while Rpm has a value.
        /// </summary>
        public void SetWheelCircumference(double value)
        {
            WheelCircumference = value;
        }
    }
}
