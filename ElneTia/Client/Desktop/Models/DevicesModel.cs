/*
 * Keeps the device list and radio availability current for the devices screen. The constructor
 * seeds the list with the virtual power model and every device already discovered. It then follows
 * discovery and loss events and the three availability streams, each moved onto the UI thread
 * because the list and properties are bound to views.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
    /// <summary>
    /// The devices screen's list: the virtual power device first, then one model per discovered
    /// device, removed again when the device is lost; plus which radios are available.
    /// </summary>
    public class DevicesModel : ReactiveObject
    {
        /// <summary>
        /// Collects the constructor's subscriptions so they can be ended together.
        /// </summary>
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();
        private bool _antAvailable, _bluetoothAvailable, _bluegigaAvailable;

        public DevicesModel(IDeviceService deviceService, IDeviceDiscoveryTracking deviceDiscoveryTracking,
                            IPhysicalDeviceModelFactory deviceModelFactory, VirtualDeviceModel virtualDeviceModel)
        {
            Devices.Add(virtualDeviceModel);
            foreach (var device in deviceDiscoveryTracking.DiscoveredDevices)
            {
                Devices.Add(deviceModelFactory.Create(device));
            }

            // A discovery for a device already in the list, for example one from the initial
            // snapshot, is skipped, so each device gets one model.
            deviceDiscoveryTracking.DeviceDiscovered
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(d => Devices.All(m => m.Device != d))
                .Subscribe(d => Devices.Add(deviceModelFactory.Create(d)))
                .RegisterWith(_lifetimeManager);
            // Only physical models are removed, so the virtual model stays; the matches are copied
            // with ToList before removal so the list is not changed while it is being enumerated.
            deviceDiscoveryTracking.DeviceLost
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(d => Devices.RemoveAll(Devices.Where(m => m is PhysicalDeviceModel && m.Device == d).ToList()))
                .RegisterWith(_lifetimeManager);

            deviceService.AntAvailable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(a => AntAvailable = a).RegisterWith(_lifetimeManager);
            deviceService.BluetoothAvailable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(a => BluetoothAvailable = a).RegisterWith(_lifetimeManager);
            deviceService.BluegigaAvailable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(a => BluegigaAvailable = a).RegisterWith(_lifetimeManager);
            // Passed through unchanged; unlike the others, it is not moved to the UI thread.
            LegacyAntDeviceConnected = deviceService.LegacyAntDeviceConnected;
        }

        public IReactiveList<DeviceModel> Devices { get; } = new ReactiveList<DeviceModel>();

        public bool AntAvailable { get => _antAvailable; set => this.RaiseAndSetIfChanged(ref _antAvailable, value); }

        public bool BluetoothAvailable { get => _bluetoothAvailable; set => this.RaiseAndSetIfChanged(ref _bluetoothAvailable, value); }

        public bool BluegigaAvailable { get => _bluegigaAvailable; set => this.RaiseAndSetIfChanged(ref _bluegigaAvailable, value); }

        public IObservable<bool> LegacyAntDeviceConnected { get; }
    }
}
