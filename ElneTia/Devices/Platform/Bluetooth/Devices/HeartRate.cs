/*
 * Wraps a Bluetooth heart-rate sensor. The constructor builds a HeartRateMeasurement
 * characteristic and makes it the device's only entry in Characteristics. Each heart-rate value it
 * emits is wrapped by DeviceController.GenerateHeartRateUpdate with this device as source and
 * pushed into a private subject. HeartRateUpdated exposes that subject, and SubscribeToSubjects
 * forwards it to a DeviceController.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Devices.Client;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
    public class HeartRate : AbstractBluetoothDevice, IHeartRateDevice
    {
        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>> _heartRateUpdatedSubject = new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();
        public HeartRate(string id, IDeviceService deviceService, IBluetoothAdapter hardwareConnector, string name, string advertisingName, SensorType sensorType, ElneTia.Devices.Client.Interfaces.Enum.DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler)
            : base(id, deviceService, hardwareConnector, name, advertisingName, sensorType, deviceCategory, deviceScheduler)
        {
            var heartRateMeasurement = new HeartRateMeasurement();
            // Scheduler.Immediate pushes each update synchronously on the thread that raised it.
            // The returned subscription is not kept, so it stays active for as long as the
            // measurement emits.
            heartRateMeasurement.HeartRateUpdated.ObserveOn(Scheduler.Immediate).Subscribe(hr => _heartRateUpdatedSubject.OnNext(DeviceController.GenerateHeartRateUpdate(this, hr)));
            Characteristics = new List<ICharacteristic>() { heartRateMeasurement };
        }
        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => _heartRateUpdatedSubject;
        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Because this is an iterator, the subscription is only made when the caller
            // enumerates the result, and the caller owns the returned IDisposable.
            yield return HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate);
        }
    }
}
