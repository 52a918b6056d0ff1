/*
 * Prepares devices for the signed-in member: discovered devices are recorded against the member,
 * discovery is started, and automatic connections are retried whenever ANT or Bluetooth reports
 * available. Every subscription goes into one lifetime manager, so Dispose tears them all down
 * together. The member-change subscription is made in the constructor, while the discovery and
 * availability wiring waits for Initialize, whose body runs only on its first call. Sleep and Wake
 * are forwarded to the autoconnector and can be overridden by subclasses.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Utilities;

namespace ElneTia.Client.Services
{
    [Preserve(AllMembers = true)]
    public abstract class DeviceStartupService : IDeviceStartupService, ILifetimeManager
    {
        private readonly ElneTia.Devices.Client.Interfaces.IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IDevicePersistence _devicePersistence;
        private readonly IDeviceAutoconnector _deviceAutoconnector;

        private bool _initialized;
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();

        protected DeviceStartupService(ElneTia.Devices.Client.Interfaces.IDeviceController deviceController,
            ElneTia.Devices.Client.Interfaces.IDeviceLifecycleController deviceLifecycleController,
            ElneTia.Devices.Client.Interfaces.IDeviceService deviceService,
            ElneTia.Devices.Client.Interfaces.IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IFileLogger logger,
            IMemberService memberService,
            IMessageBus messageBus,
            ISchedulerProvider schedulerProvider,
            IUnitOfWork unitOfWork,
            IDevicePersistence devicePersistence,
            IDeviceAutoconnector deviceAutoconnector)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _devicePersistence = devicePersistence;
            _deviceAutoconnector = deviceAutoconnector;
            DeviceController = deviceController;
            DeviceLifecycleController = deviceLifecycleController;
            DeviceService = deviceService;
            // GetType() yields the concrete subclass, so the log writer is given the derived type
            // rather than this base class.
            Logger = new FileLogWriter(logger, GetType());
            MemberService = memberService;
            MessageBus = messageBus;
            SchedulerProvider = schedulerProvider;
            UnitOfWork = unitOfWork;

            // Subscribing here rather than in Initialize means a member change disconnects devices
            // even before Initialize runs; registering it lets Dispose end the subscription.
            Register(MemberService.CurrentMemberChanged.Subscribe(OnCurrentMemberChanged));
        }

        protected ElneTia.Devices.Client.Interfaces.IDeviceController DeviceController { get; }
        public ElneTia.Devices.Client.Interfaces.IDeviceLifecycleController DeviceLifecycleController { get; }
        public ElneTia.Devices.Client.Interfaces.IDeviceService DeviceService { get; }
        protected FileLogWriter Logger { get; }
        public IMemberService MemberService { get; }
        protected IMessageBus MessageBus { get; }
        protected ISchedulerProvider SchedulerProvider { get; }
        private IUnitOfWork UnitOfWork { get; }

        public void Deregister(IDisposable item, bool dispose = false)
        {
            _lifetimeManager.Deregister(item, dispose);
        }

        /// <summary>
        /// Dispose(true) disposes the lifetime manager and with it every subscription passed to
        /// Register.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) { _lifetimeManager.Dispose(); }
        }

        public void Initialize()
        {
            // A second call returns at once, so subscriptions are not duplicated and discovery is
            // not restarted.
            if (_initialized) { return; }
            _initialized = true;

            // The discovery subscription is made before discovery starts, so devices reported as
            // soon as DiscoverDevices begins still reach SaveDevice.
            Register(_deviceDiscoveryTracking.DeviceDiscovered.Subscribe(d => SaveDevice(d.DeviceInformation)));
            DeviceService.DiscoverDevices();

            // Only true values pass the filter, so each report that ANT is available triggers a
            // retry while false reports are ignored; Bluetooth below follows the same rule.
            Register(DeviceService.AntAvailable.Where(connected => connected)
                .Subscribe(_ => _deviceAutoconnector.RetryAutoconnections()));
            Register(DeviceService.BluetoothAvailable.Where(connected => connected)
                .Subscribe(_ => _deviceAutoconnector.RetryAutoconnections()));
        }

        private void OnCurrentMemberChanged(Domain.Member currentMember)
        {
            // Every member change disconnects all devices, including a change to no member, before
            // the early return.
            DeviceService.DisconnectAll();
            if (currentMember == null) { return; }

            // ToList takes a snapshot, so the loop walks a copy of the discovered devices; each is
            // saved for the new member, covering devices found while nobody was signed in.
            foreach (var device in _deviceDiscoveryTracking.DiscoveredDevices.ToList())
            {
                SaveDevice(device.DeviceInformation);
            }
        }

        public void Register(params IDisposable[] items)
        {
            _lifetimeManager.Register(items);
        }

        private void SaveDevice(ElneTia.Devices.Client.Interfaces.IDeviceInformation deviceInformation)
        {
            // With no member nothing is stored; such devices are saved later by
            // OnCurrentMemberChanged once a member is set.
            if (MemberService.CurrentMember == null) { return; }

            _devicePersistence.EnsureUserDeviceIsCreated(deviceInformation, MemberService.CurrentMember.Id);
        }

        public virtual void Sleep()
        {
            _deviceAutoconnector.Sleep();
        }

        public virtual void Wake()
        {
            _deviceAutoconnector.Wake();
        }
    }
}
