/*
 * Gives ANT sensors a common base that hands shared services to the general device base and
 * exposes manufacturer ID, model ID and manufacturer data page content as streams. Subclasses push
 * values into the protected subjects, and the public properties expose those same subjects as
 * read-only observables. The constructor links the two ID subjects to an identity-changed listener
 * taken from SharedCreationParameters, so each ID published is reported together with the device.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.ANT
{
    /// <summary>
    /// Base for ANT sensors; the replay subjects let a late subscriber still get the last identity
    /// values published by a subclass.
    /// </summary>
    public abstract class AbstractAntDevice : AbstractDevice
    {
        protected readonly ReplaySubject<int> _manufacturerIdSubject;
        public IObservable<int> ManufacturerId => _manufacturerIdSubject;
        protected readonly ReplaySubject<int> _modelIdSubject;
        public IObservable<int> ModelId => _modelIdSubject;
        /// <summary>
        /// Unlike the two IDs, manufacturer data has no listener link here, so only subscribers to
        /// ManufacturerData see it.
        /// </summary>
        protected readonly ReplaySubject<ManufacturerDataPageContent> _manufacturerDataSubject;
        public IObservable<ManufacturerDataPageContent> ManufacturerData => _manufacturerDataSubject;

        protected AbstractAntDevice(SharedCreationParameters sharedParams, string id, string name, NetworkType networkType, SensorType sensorType, DeviceCategory deviceCategory)
            : base(id, sharedParams.DeviceService, name, networkType, sensorType, deviceCategory, sharedParams.DeviceScheduler)
        {
            // A buffer of one keeps only the newest value: if a subclass publishes 5 and then 7
            // before anyone subscribes, a new subscriber receives just 7.
            _manufacturerIdSubject = new ReplaySubject<int>(1);
            _modelIdSubject = new ReplaySubject<int>(1);
            _manufacturerDataSubject = new ReplaySubject<ManufacturerDataPageContent>(1);
            var listener = sharedParams.AntDeviceIdentityChangedListener;
            // Nothing filters repeats, so publishing the same ID twice calls the listener twice.
            _manufacturerIdSubject.Subscribe(manufacturerId => listener.OnAntManufacturerIdChanged(this, manufacturerId));
            _modelIdSubject.Subscribe(modelId => listener.OnAntModelIdChanged(this, modelId));
        }

        /// <summary>
        /// Services every ANT device receives at construction; the non-Android subclass extends
        /// this with channel and command plumbing.
        /// </summary>
        public class SharedCreationParameters
        {
            public readonly IDeviceService DeviceService;

            public readonly IDeviceScheduler DeviceScheduler;

            public readonly IAntDeviceIdentityChangedListener AntDeviceIdentityChangedListener;

            /// <summary>
            /// The three references are stored exactly as passed, with no null checks here.
            /// </summary>
            public SharedCreationParameters(
                IDeviceService deviceService,
                IDeviceScheduler deviceScheduler,
                IAntDeviceIdentityChangedListener antDeviceIdentityChangedListener
            )
            {
                DeviceService = deviceService;
                DeviceScheduler = deviceScheduler;
                AntDeviceIdentityChangedListener = antDeviceIdentityChangedListener;

            }
        }
    }
}
