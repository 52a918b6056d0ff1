/*
 * Wraps a heart-rate measurement characteristic as a device. The constructor creates the
 * characteristic and makes it the device's only characteristic. Each reading it reports is tagged
 * with this device and pushed into a subject that backs HeartRateUpdated. When a controller is
 * attached through SubscribeToSubjects, those updates are passed to the controller's heart-rate
 * send method. The factory builds these devices and supplies a default name when the advertising
 * data has none.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Blue.DeviceDetectors;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
    public class HeartRate : AbstractBluegigaDevice, IHeartRateDevice
    {
        public static readonly byte[] HeartRateMeasurementService = {0x0D, 0x18};

        /// <summary>
        /// Created as a field initializer so it already exists when the constructor subscribes the
        /// characteristic to it.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<IHeartRateDevice, int?>> _heartRateUpdatedSubject = new Subject<IDeviceUpdate<IHeartRateDevice, int?>>();

        public HeartRate(string id, DeviceService deviceService, IBluegigaAdapter hardwareConnector, string name, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler)
            : base(id, deviceService, hardwareConnector, name, sensorType, deviceCategory, deviceScheduler)
        {
            var hrm = new HeartRateMeasurement();
            // Scheduler.Immediate makes the forwarding run on the thread that delivers the
            // reading, without queueing it elsewhere.
            hrm.HeartRateUpdated.ObserveOn(Scheduler.Immediate).Subscribe(hr => _heartRateUpdatedSubject.OnNext(DeviceController.GenerateHeartRateUpdate(this, hr)));
            Characteristics = new List<ICharacteristic>
            {
                hrm
            };
        }

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => _heartRateUpdatedSubject;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            // Yields one subscription per attached controller; disposing the returned handle stops
            // forwarding to that controller.
            yield return HeartRateUpdated.Subscribe(deviceController.SendDeviceHeartRateUpdate);
        }
    }

    public class HeartRateFactory : HeartRateDetector, IBluegigaDeviceFactory
    {
        private readonly IDeviceScheduler _deviceScheduler;

        public HeartRateFactory(IDeviceScheduler deviceScheduler)
        {
            _deviceScheduler = deviceScheduler;
        }

        public AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareConnector)
        {
            // A null advertised name falls back to "Heart Rate"; a non-null name, even an empty
            // one, is used as given.
            return new HeartRate(id, deviceService, hardwareConnector, advertisingData.Name ?? "Heart Rate", SensorType.HeartRate, DeviceCategory.HeartRate, _deviceScheduler);
        }
    }
}
