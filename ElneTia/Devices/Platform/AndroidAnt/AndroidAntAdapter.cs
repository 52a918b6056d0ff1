/*
 * Turns raw discovery and loss events from the hardware connector into device objects and
 * republishes them on its own DeviceDiscovered and DeviceLost subjects. Devices are kept in two
 * dictionaries keyed by the numeric DeviceInfo.Id: discovered and lost. For an unknown id, the
 * first factory whose CanCreate accepts the info builds the device, and that device is registered
 * with the hardware connector. A lost device moves to the lost map, and rediscovery moves the same
 * instance back instead of building a new one. Shutdown reports every discovered device as lost,
 * disconnects it, clears the map and stops discovery.
 */
namespace ElneTia.Devices.Platform.AndroidAnt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Subjects;
    using ElneTia.Devices.Client.Interfaces;
    using ElneTia.Devices.HAL.AndroidAnt;
    using ElneTia.Extensions;

    public class AndroidAntAdapter
    {
        private readonly object _syncRoot = new object();

        private readonly IDeviceService _deviceService;
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IAndroidAntHardwareConnector _antHardwareConnector;
        private readonly IAndroidAntDeviceConnectorManager _androidAntDeviceConnectorManager;
        private readonly IEnumerable<DeviceFactory> _factories;

        private readonly ISubject<AbstractAntAndroidDevice> _deviceDiscovered = new Subject<AbstractAntAndroidDevice>();
        private readonly ISubject<AbstractAntAndroidDevice> _deviceLost = new Subject<AbstractAntAndroidDevice>();

        public enum AdapterState
        {
            StandBy,
            Scanning,
            Connecting,
            FindingServices,
            /// <summary>
            /// Listening has the explicit value 6, so the enum is not contiguous and numeric values
            /// after FindingServices are not sequential.
            /// </summary>
            Listening = 6,
        }

        /// <summary>
        /// In the code paths shown, an id is in at most one of these maps: discovery and loss each
        /// move the entry from one map to the other.
        /// </summary>
        private readonly IDictionary<int, AbstractAntAndroidDevice> _discoveredDevices = new Dictionary<int, AbstractAntAndroidDevice>();
        private readonly IDictionary<int, AbstractAntAndroidDevice> _lostDevices = new Dictionary<int, AbstractAntAndroidDevice>();

        public AndroidAntAdapter(
            IDeviceService deviceService,
            IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IAndroidAntHardwareConnector antHardwareConnector,
            IAndroidAntDeviceConnectorManager androidAntDeviceConnectorManager,
            IEnumerable<DeviceFactory> factories)
        {
            _deviceService = deviceService;
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _antHardwareConnector = antHardwareConnector;
            _androidAntDeviceConnectorManager = androidAntDeviceConnectorManager;
            _factories = factories;

            State = AdapterState.StandBy;
            // From construction on, every hardware discovery and loss event flows into the
            // handlers below.
            _antHardwareConnector.DeviceDiscovered.Subscribe(OnDeviceInfoReady);
            _antHardwareConnector.DeviceLost.Subscribe(OnDeviceInfoLost);
        }

        public IObservable<AbstractAntAndroidDevice> DeviceDiscovered => _deviceDiscovered;

        public IObservable<AbstractAntAndroidDevice> DeviceLost => _deviceLost;

        public AdapterState State { get; set; }

        public void StartDiscovery()
        {
            State = AdapterState.Scanning;
            _antHardwareConnector.StartDiscovery();
        }

        public void Shutdown()
        {
            State = AdapterState.StandBy;

            lock (_discoveredDevices)
            {
                // Each device is reported to discovery tracking with the reason text before being
                // disconnected.
                _discoveredDevices.Values.ForEach(device =>
                {
                    _deviceDiscoveryTracking.DoDeviceLost(
                        device,
                        "adapter is shutting down");
                    device.Disconnect();
                });

                _discoveredDevices.Clear();
            }

            _antHardwareConnector.StopDiscovery();
        }

        private void OnDeviceInfoReady(DeviceInfo deviceInfo)
        {
            lock (_discoveredDevices)
            {
                // A rediscovered id gets back its earlier device instance, and that instance is
                // emitted on DeviceDiscovered again without a second RegisterDevice call.
                if (_lostDevices.ContainsKey(deviceInfo.Id))
                {
                    var device = _lostDevices[deviceInfo.Id];
                    _lostDevices.Remove(deviceInfo.Id);

                    lock (_discoveredDevices)
                    {
                        _discoveredDevices.Add(int.Parse(device.Id), device);
                    }

                    _deviceDiscovered.OnNext(device);
                    return;
                }
            }

            lock (_discoveredDevices)
            {
                // A repeated discovery of an id that is already known is ignored.
                if (_discoveredDevices.ContainsKey(deviceInfo.Id))
                {
                    return;
                }

                // Factories are tried in enumeration order. If none accepts the info, it is
                // dropped, and a later report of the same id tries again.
                var factory = _factories.FirstOrDefault(f => f.CanCreate(deviceInfo));
                if (factory == null)
                {
                    return;
                }

                var device = factory.Create(
                    deviceInfo.Id.ToString(), deviceInfo, _deviceService, _androidAntDeviceConnectorManager);

                lock (_discoveredDevices)
                {
                    _discoveredDevices.Add(deviceInfo.Id, device);
                    _antHardwareConnector.RegisterDevice(device);
                }

                // Subscribers run while the dictionary lock is still held.
                _deviceDiscovered.OnNext(device);
            }
        }

        private void OnDeviceInfoLost(DeviceInfo deviceInfo)
        {
            lock (_discoveredDevices)
            {
                // Loss of an id that was never discovered, or is already lost, is ignored.
                if (!_discoveredDevices.ContainsKey(deviceInfo.Id))
                {
                    return;
                }

                var device = _discoveredDevices[deviceInfo.Id];
                _discoveredDevices.Remove(deviceInfo.Id);
                lock (_lostDevices)
                {
                    _lostDevices.Add(deviceInfo.Id, device);
                }

                _deviceLost.OnNext(device);
            }
        }
    }
}
