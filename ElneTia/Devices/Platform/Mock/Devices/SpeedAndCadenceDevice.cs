/*
 * Simulates a speed and cadence sensor. Every 100 ms it publishes the current Cadence and Speed
 * through two subjects. SubscribeToSubjects forwards them to a controller's cadence and speed send
 * methods. The constructor overwrites the default id "12345" with its argument.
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
    public class SpeedAndCadenceDevice : MockAbstractDevice, ICadenceDevice, ISpeedDevice, IHasWheelCircumference
    {
        public int Cadence { get; set; } = 70;
        public double Speed { get; set; } = 70;
        /// <summary>
        /// Here the published speed comes straight from Speed, so changing this value leaves the
        /// emitted updates unchanged.
        /// </summary>
        public double WheelCircumference { get; set; } = 2079.73;

        public override string FriendlyId { get; } = "12345";

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated = new Subject<IDeviceUpdate<ICadenceDevice, int?>>();
        private readonly ISubject<IDeviceUpdate<ISpeedDevice, double?>> _speedUpdated = new Subject<IDeviceUpdate<ISpeedDevice, double?>>();

        public SpeedAndCadenceDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler, string friendlyId) : base(friendlyId, deviceService, friendlyId, networkType, SensorType.CyclingSpeedCadence, DeviceCategory.SpeedCadence, deviceScheduler)
        {
            FriendlyId = friendlyId;

            // The timer runs from construction on, feeding the subjects whether or not a
            // controller is attached. ObserveOn(Scheduler.Immediate) keeps the handler on the
            // timer's thread.
            Observable.Interval(TimeSpan.FromSeconds(.1))
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(_ =>
                {
                    _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, Cadence));
                    _speedUpdated.OnNext(DeviceController.GenerateSpeedUpdate(this, Speed));
                });
        }

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;
        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => _speedUpdated;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Built eagerly, so both subscriptions are live when this returns.
            return new List<IDisposable>()
            {
                CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate),
                SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate)
            };
        }
    }
}
