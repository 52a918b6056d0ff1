using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;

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
        protected readonly ReplaySubject<ManufacturerDataPageContent> _manufacturerDataSubject;
        public IObservable<ManufacturerDataPageContent> ManufacturerData => _manufacturerDataSubject;

        /// <summary>
        /// Services every ANT device receives at construction; the non-Android subclass extends
        /// this with channel and command plumbing.
        /// </summary>
        public class SharedCreationParameters
        {
            public readonly IDeviceService DeviceService;

            public readonly IDeviceScheduler DeviceScheduler;

            public readonly IAntDeviceIdentityChangedListener AntDeviceIdentityChangedListener;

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
