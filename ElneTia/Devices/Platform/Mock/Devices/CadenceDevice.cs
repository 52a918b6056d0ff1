/*
 * Simulates a cadence sensor for the mock platform. Ten times a second it wraps the current
 * Cadence value, 60 by default, in a device update and pushes it through a subject.
 * SubscribeToSubjects hands that stream to a DeviceController, which receives every update through
 * SendDeviceCadenceUpdate.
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
    public class CadenceDevice : MockAbstractDevice, ICadenceDevice
    {
        public int Cadence { get; set; } = 60;
        public override string FriendlyId { get; } = "12345";

        public CadenceDevice(DeviceService deviceService, NetworkType networkType, IDeviceScheduler deviceScheduler, string friendlyId)
            : base(friendlyId, deviceService, friendlyId, networkType, SensorType.Cad, DeviceCategory.Cadence, deviceScheduler)
        {
            // Replaces the "12345" initializer with the given id, which is also passed to the base
            // as both id and name.
            FriendlyId = friendlyId;

            // Cadence is read on every tick, so a new value shows up in the next update, at most
            // about 100 ms later.
            Observable.Interval(TimeSpan.FromSeconds(0.1)).ObserveOn(Scheduler.Immediate).Subscribe(_ =>
            {
                _cadenceUpdated.OnNext(DeviceController.GenerateCadenceUpdate(this, Cadence));
            });
        }

        private readonly ISubject<IDeviceUpdate<ICadenceDevice, int?>> _cadenceUpdated =
            new Subject<IDeviceUpdate<ICadenceDevice, int?>>();

        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => _cadenceUpdated;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
        }
    }
}
