/*
 * Coordinates device discovery and connection state across the Bluegiga, Bluetooth, desktop ANT,
 * Android ANT and CompuTrainer back ends. The constructor subscribes to each hardware connector's
 * availability stream: it records a support flag, then either creates that back end's adapter or
 * starts its discovery, depending on whether DiscoverDevices has been called. Adapters forward the
 * devices they find or lose into the discovery tracker. Devices report their transitions through
 * the Do* methods, which move them between five state lists under one lock and publish on
 * subjects. Every transition ends in DeviceStateChanged, which the constructor feeds, with
 * discovery events, into controller registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Extensions;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.HAL.AndroidAnt;
using ElneTia.Devices.Platform.AndroidAnt;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.CompuTrainer;
using ElneTia.Devices.Studio.Bluegiga;
using ElneTia.Devices.HAL.CompuTrainer.Interfaces;

namespace ElneTia.Devices.Client
{
    [Preserve(AllMembers = true)]
    public class DeviceService : IDeviceService, IDisposable
    {
        /// <summary>
        /// Receives RegisterDevice or DeregisterDevice for every device event that passes through
        /// the pipeline built at the end of the constructor.
        /// </summary>
        protected readonly IDeviceController DeviceController;
        private readonly IBluegigaHardwareConnector _bluegigaHardwareConnector;
        private readonly IBluetoothHardwareConnector _bluetoothHardwareConnector;
        private readonly IANTHardwareConnector _antHardwareConnector;
        private readonly IAndroidAntHardwareConnector _androidAntHardwareConnector;
        private readonly IAndroidAntDeviceConnectorManager _androidAntDeviceConnectorManager;
        /// <summary>
        /// Copied to a list at construction. Handlers get OnDeviceConnected on connect, and
        /// OnDeviceNotConnected for any state other than Invalid or Connected.
        /// </summary>
        private readonly IList<IDeviceServiceStateHandler> _stateHandlers;
        /// <summary>
        /// Holds the enum default until SetAntNetwork is called, and is reapplied every time
        /// InitAntConnector runs.
        /// </summary>
        private AntNetworkType _antNetworkType;
        /// <summary>
        /// The three adapters are created lazily, and each at most once, by their Init* methods.
        /// </summary>
        private BluegigaAdapter _bluegigaAdapter;
        private BluetoothAdapter _bluetoothAdapter;
        private AndroidAntAdapter _androidAntAdapter;
        /// <summary>
        /// Set true by DiscoverDevices. It decides whether an availability change starts discovery
        /// or only creates an adapter.
        /// </summary>
        private bool _isDiscovering;
        /// <summary>
        /// Guards the five state lists and the creation of the Bluegiga adapter.
        /// </summary>
        private readonly Object _syncRoot = new Object();
        /// <summary>
        /// These are plain subjects, so late subscribers miss earlier events. The Do* methods call
        /// OnNext while holding _syncRoot, so subscribers run inside that lock.
        /// </summary>
        private readonly ISubject<IDevice> _deviceConnecting = new Subject<IDevice>();
        private readonly ISubject<IDevice> _deviceConnected = new Subject<IDevice>();
        private readonly ISubject<String> _deviceConnectError = new Subject<String>();
        private readonly ISubject<IDevice> _deviceDisconnected = new Subject<IDevice>();
        private readonly ISubject<IDevice> _deviceInterrupted = new Subject<IDevice>();
        private readonly ISubject<IDevice> _deviceStateChanged = new Subject<IDevice>();
        /// <summary>
        /// Five state buckets. Each Do* method first removes the device from all of them, then adds
        /// it to one.
        /// </summary>
        private readonly IList<IDevice> _connectedDevices = new List<IDevice>();
        private readonly IList<IDevice> _interruptedDevices = new List<IDevice>();
        private readonly IList<IDevice> _disconnectedDevices = new List<IDevice>();
        private readonly IList<IDevice> _connectingDevices = new List<IDevice>();
        private readonly IList<IDevice> _disconnectingDevices = new List<IDevice>();
        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IUserFacingDeviceDiscovery _userFacingDeviceDiscovery;
        /// <summary>
        /// Replays only the latest value, so a late subscriber immediately gets the current
        /// legacy-ANT state.
        /// </summary>
        private readonly ISubject<Boolean> _legacyAntDeviceConnected = new ReplaySubject<Boolean>(1);
        private readonly IAntConnector _antConnector;
        /// <summary>
        /// Kept as the sequence passed in and handed unchanged to the Android adapter. The Bluegiga
        /// and Bluetooth factories are materialized with ToList instead.
        /// </summary>
        private readonly IEnumerable<DeviceFactory> _androidAntFactories;
        private readonly IList<IBluegigaDeviceFactory> _bluegigaFactories;
        private readonly IList<IBluetoothDeviceFactory> _bluetoothFactories;
        private readonly IBluegigaRecorder _bluegigaRecorder;
        protected readonly IFileLogger FileLogger;
        protected readonly IDeviceScheduler DeviceScheduler;
        protected readonly ICompuTrainerConnector CompuTrainerConnector;
        protected IDisposable CompuTrainerDisconnectionWatcher;
        protected IDisposable CompuTrainerConnectionWatcher;

        public DeviceService(
            IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IUserFacingDeviceDiscovery userFacingDeviceDiscovery,
            IAntConnector antConnector,
            IEnumerable<IDeviceServiceStateHandler> stateHandlers,
            IDeviceController deviceController,
            IBluegigaHardwareConnector bluegigaHardwareConnector,
            IBluetoothHardwareConnector bluetoothHardwareConnector,
            IANTHardwareConnector antHardwareConnector,
            IAndroidAntHardwareConnector androidAntHardwareConnector,
            IAndroidAntDeviceConnectorManager androidAntDeviceConnectorManager,
            ICompuTrainerConnector compuTrainerConnector,
            IEnumerable<IBluegigaDeviceFactory> bluegigaFactories,
            IEnumerable<DeviceFactory> androidAntFactories,
            IEnumerable<IBluetoothDeviceFactory> bluetoothFactories,
            IFileLogger fileLogger,
            IDeviceScheduler deviceScheduler,
            IBluegigaRecorder bluegigaRecorder)
        {
            // Only deviceController gets an explicit argument check. The connectors are
            // dereferenced further down.
            if (deviceController == null) throw new ArgumentNullException("deviceController");

            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _userFacingDeviceDiscovery = userFacingDeviceDiscovery;
            _antConnector = antConnector;
            _androidAntFactories = androidAntFactories;
            _bluegigaFactories = bluegigaFactories.ToList();
            _bluetoothFactories = bluetoothFactories.ToList();
            FileLogger = fileLogger;
            DeviceScheduler = deviceScheduler;
            _bluegigaRecorder = bluegigaRecorder;
            _stateHandlers = stateHandlers.ToList();
            DeviceController = deviceController;

            _bluegigaHardwareConnector = bluegigaHardwareConnector;
            // The handler is subscribed before Initialize, so any availability value the connector
            // pushes during initialization reaches it. The same order is used for each connector
            // below.
            _bluegigaHardwareConnector.IsAvailable.Subscribe(available =>
            {
                HasBluegigaSupport = available;
                DoBluegigaAvailableChanged(available);
            });
            _bluegigaHardwareConnector.Initialize();

            _bluetoothHardwareConnector = bluetoothHardwareConnector;
            _bluetoothHardwareConnector.IsAvailable.Subscribe(available =>
            {
                HasBluetoothSupport = available;
                DoBluetoothAvailableChanged(available);
            });
            _bluetoothHardwareConnector.Initialize();

            _antHardwareConnector = antHardwareConnector;
            _antHardwareConnector.IsAvailable.Subscribe(available =>
            {
                HasAntSupport = available;
                DoAntAvailableChanged(available);
            });
            // Forwards the connector's legacy-ANT flag into the replaying subject exposed as
            // LegacyAntDeviceConnected.
            _antHardwareConnector.LegacyAntDeviceConnected.Subscribe(_legacyAntDeviceConnected);
            _antHardwareConnector.Initialize();

            CompuTrainerConnector = compuTrainerConnector;

            _androidAntHardwareConnector = androidAntHardwareConnector;
            _androidAntDeviceConnectorManager = androidAntDeviceConnectorManager;
            _androidAntHardwareConnector.IsAvailable.Subscribe(available =>
            {
                HasAndroidAntSupport = available;
                DoAndroidAntAvailableChanged(available);
            });
            _androidAntHardwareConnector.Initialize();

            // CombineLatest emits only after both streams have produced a value, then ORs them.
            // For example, desktop ANT false and Android ANT true gives true.
            AntAvailable = Observable.CombineLatest(_antHardwareConnector.IsAvailable, _androidAntHardwareConnector.IsAvailable, (a, b) => a || b);
            // This subscription only logs each state change.
            DeviceStateChanged.Subscribe(OnDeviceStateChanged);

            // Flattens each discovery event into its affected devices and merges them with state
            // changes. The result is observed on the shared event-looper scheduler, so controller
            // calls run there rather than on the thread that raised the event.
            _userFacingDeviceDiscovery
                .DeviceDiscoveredOrLostOrTransitioned
                .SelectMany(e => e.AffectedDevices())
                .Merge(DeviceStateChanged)
                .ObserveOn(deviceScheduler.GetSharedEventLooperScheduler())
                .Subscribe(device =>
                {
                    // Registration needs the Connected state plus either tracker discovery or the
                    // device being a virtual power device. A Connected virtual power device
                    // registers even if it was never discovered; a discovered device in the
                    // Connecting state is deregistered.
                    if ((_userFacingDeviceDiscovery.IsDeviceDiscovered(device) || device is IVirtualPowerDevice) && device.State == DeviceState.Connected)
                    {
                        DeviceController.RegisterDevice(device);
                    }
                    else
                    {
                        DeviceController.DeregisterDevice(device);
                    }
                });
        }

        /// <summary>
        /// Calls Dispose(false), which returns at once, so finalization releases nothing.
        /// </summary>
        ~DeviceService()
        {
            Dispose(false);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposing) return;

            Log("Disposing Bluegiga adapter...");
            // The CompuTrainer watchers are disposed before the connector. This stops their timers
            // from calling Locate on a connector that is already disposed.
            _bluegigaAdapter?.Dispose();

            Log("Disposing CompuTrainer connector...");
            CompuTrainerDisconnectionWatcher?.Dispose();
            CompuTrainerConnectionWatcher?.Dispose();
            CompuTrainerConnector?.Dispose();

            Log("Disposing ANT connector...");
            _antConnector?.Shutdown(AntShutdownReason.DeviceServiceDisposed);

            // The assumption is that the hardware connector implementation should
            // be disposable, but we don't want to make it a requirement.
            var disposable = _antHardwareConnector as IDisposable;
            // The cast yields null for a connector that is not IDisposable. In that case the
            // null-conditional call skips disposal and only the log lines run.
            Log($"disposing of ANT hardware connector {disposable}");
            disposable?.Dispose();
            Log($"disposed of ANT hardware connector");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public String Version { get { return "ElneTia.Devices 1.0"; } }

        /// <summary>
        /// Returns an array copied under the lock, so callers can enumerate while Do* methods
        /// change the list. The other four bucket properties work the same way.
        /// </summary>
        public IEnumerable<IDevice> ConnectedDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    return _connectedDevices.ToArray();
                }
            }
        }

        public IEnumerable<IDevice> InterruptedDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    return _interruptedDevices.ToArray();
                }
            }
        }

        public IEnumerable<IDevice> DisconnectedDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    return _disconnectedDevices.ToArray();
                }
            }
        }

        public IEnumerable<IDevice> ConnectingDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    return _connectingDevices.ToArray();
                }
            }
        }

        public IEnumerable<IDevice> DisconnectingDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    return _disconnectingDevices.ToArray();
                }
            }
        }

        public IObservable<Boolean> LegacyAntDeviceConnected => _legacyAntDeviceConnected;

        #region Discovering Devices
        /// <summary>
        /// Once discovery is on, repeat calls do nothing. Each Discover* call below also returns
        /// early when its hardware support flag is false.
        /// </summary>
        public void DiscoverDevices()
        {
            if (_isDiscovering) return;

            _isDiscovering = true;

            DiscoverAntDevices();
            DiscoverAndroidAntDevices();
            DiscoverBluegigaDevices();
            DiscoverBluetoothDevices();
            DiscoverCompuTrainer();
        }

        public Boolean HasAntSupport { get; private set; }
        public Boolean HasBluegigaSupport { get; private set; }
        public Boolean HasBluetoothSupport { get; private set; }
        public Boolean HasAndroidAntSupport { get; private set; }

        /// <summary>
        /// The connector is initialized first and then given the stored network type, so a network
        /// chosen earlier through SetAntNetwork is reapplied.
        /// </summary>
        private void InitAntConnector()
        {
            _antConnector.Init();
            _antConnector.SetAntNetwork(_antNetworkType);
        }

        public void DiscoverAntDevices()
        {
            if (!HasAntSupport)
            {
                return;
            }

            // If the connector is already background scanning, it is only asked to refresh its
            // discovered devices instead of being reinitialized.
            if (_antConnector != null && _antConnector.IsBackgroundScanning)
            {
                _antConnector.RefreshDiscoveredDevices();
                return;
            }

            InitAntConnector();
            _antConnector?.DiscoverAntDevices();
        }

        /// <summary>
        /// Each call replaces both polling watchers, so repeated calls never leave more than one of
        /// each running.
        /// </summary>
        public void DiscoverCompuTrainer()
        {
            WatchForCompuTrainerConnection();
            WatchCompuTrainerForDisconnection();
        }

        /// <summary>
        /// Polls every half second, starting immediately, on the task pool scheduler. When the
        /// discovered CompuTrainer is in the Disconnected state and Locate fails, the device is
        /// disconnected and reported lost.
        /// </summary>
        protected virtual void WatchCompuTrainerForDisconnection()
        {
            CompuTrainerDisconnectionWatcher?.Dispose();
            CompuTrainerDisconnectionWatcher = Observable.Timer(
                TimeSpan.Zero,
                TimeSpan.FromSeconds(.5),
                DeviceScheduler.GetTaskPoolScheduler())
                .Select(_ => _deviceDiscoveryTracking.DiscoveredDevices.FirstOrDefault(d => d is CompuTrainerDevice))
                .Where(c => c != null && c.State == DeviceState.Disconnected)
                .Subscribe(c =>
                {
                    if (!CompuTrainerConnector.Locate())
                    {
                        c.Disconnect();
                        _deviceDiscoveryTracking.DoDeviceLost(c, "computrainer disconnect detected");
                    }
                });
        }

        /// <summary>
        /// Ticks pass only while no CompuTrainer is among the discovered devices and Locate
        /// succeeds. The new device is reported discovered and then connected, by looking it up
        /// again in the tracker.
        /// </summary>
        protected virtual void WatchForCompuTrainerConnection()
        {
            CompuTrainerConnectionWatcher?.Dispose();
            CompuTrainerConnectionWatcher = Observable.Timer(
                TimeSpan.Zero,
                TimeSpan.FromSeconds(.5),
                DeviceScheduler.GetTaskPoolScheduler())
                .Where(_ => !_deviceDiscoveryTracking.DiscoveredDevices.Any(d => d is CompuTrainerDevice) && CompuTrainerConnector.Locate())
                .Subscribe(_ =>
                {
                    _deviceDiscoveryTracking.DoDeviceDiscovered(new CompuTrainerDevice("CompuTrainer", this, DeviceController, CompuTrainerConnector, FileLogger, DeviceScheduler));
                    ConnectDevice(_deviceDiscoveryTracking.DiscoveredDevices.First(d => d is CompuTrainerDevice));
                });
        }

        /// <summary>
        /// The lock makes creation idempotent even if an availability callback and
        /// DiscoverBluegigaDevices race. ObserveOn(Scheduler.Immediate) runs the tracker calls
        /// synchronously on the adapter's emitting thread.
        /// </summary>
        private void InitBluegigaAdapter()
        {
            lock (_syncRoot)
            {
                if (_bluegigaAdapter != null) return;
                Log("Creating bluegiga adapter");
                _bluegigaAdapter = new BluegigaAdapter(this, _bluegigaHardwareConnector, _bluegigaFactories, DeviceScheduler, _bluegigaRecorder);
                _bluegigaAdapter.DeviceDiscovered.ObserveOn(Scheduler.Immediate).Subscribe(_deviceDiscoveryTracking.DoDeviceDiscovered);
                _bluegigaAdapter.DeviceLost.ObserveOn(Scheduler.Immediate).Subscribe(d => _deviceDiscoveryTracking.DoDeviceLost(d, "adapter indicated device is lost"));
            }
        }

        /// <summary>
        /// Same wiring as the Bluegiga adapter, but the null check and assignment are not inside
        /// _syncRoot.
        /// </summary>
        private void InitBluetoothAdapter()
        {
            if (_bluetoothAdapter != null) return;
            Log("Creating bluetooth adapter");
            _bluetoothAdapter = new BluetoothAdapter(this, _bluetoothHardwareConnector, _bluetoothFactories);
            _bluetoothAdapter.DeviceDiscovered.ObserveOn(Scheduler.Immediate).Subscribe(_deviceDiscoveryTracking.DoDeviceDiscovered);
            _bluetoothAdapter.DeviceLost.ObserveOn(Scheduler.Immediate).Subscribe(d => _deviceDiscoveryTracking.DoDeviceLost(d, "adapter indicated device is lost"));
        }

        private void InitAndroidAntAdapter()
        {
            if (_androidAntAdapter != null) return;
            // Unlike the other adapters, the Android adapter is also given the discovery tracker
            // directly.
            _androidAntAdapter = new AndroidAntAdapter(this, _deviceDiscoveryTracking, _androidAntHardwareConnector, _androidAntDeviceConnectorManager, _androidAntFactories);
            _androidAntAdapter.DeviceDiscovered.ObserveOn(Scheduler.Immediate).Subscribe(_deviceDiscoveryTracking.DoDeviceDiscovered);
            _androidAntAdapter.DeviceLost.ObserveOn(Scheduler.Immediate).Subscribe(d => _deviceDiscoveryTracking.DoDeviceLost(d, "adapter indicated device is lost"));
        }

        /// <summary>
        /// This method never calls StartDiscovery. For Bluegiga, creating the adapter is the whole
        /// discovery step.
        /// </summary>
        public void DiscoverBluegigaDevices()
        {
            if (!HasBluegigaSupport)
            {
                return;
            }

            if (_bluegigaAdapter == null)
            {
                InitBluegigaAdapter();
            }
        }

        public void DiscoverBluetoothDevices()
        {
            if (!HasBluetoothSupport)
            {
                return;
            }

            // An adapter that is already scanning is left alone. Otherwise the adapter is created
            // if missing and discovery starts.
            if (_bluetoothAdapter != null && _bluetoothAdapter.State == BluetoothAdapter.AdapterState.Scanning)
            {
                return;
            }

            InitBluetoothAdapter();
            _bluetoothAdapter?.StartDiscovery();
        }

        public void DiscoverAndroidAntDevices()
        {
            if (!HasAndroidAntSupport)
            {
                return;
            }

            if (_androidAntAdapter != null && _androidAntAdapter.State == AndroidAntAdapter.AdapterState.Scanning)
            {
                return;
            }

            InitAndroidAntAdapter();
            _androidAntAdapter?.StartDiscovery();
        }
        #endregion

        /// <summary>
        /// Only Bluegiga, Btle, Ant and CompuTrainer devices are connected. Devices on any other
        /// network are logged and ignored.
        /// </summary>
        public void ConnectDevice(IDevice device)
        {
            if (device.Network == NetworkType.Bluegiga || device.Network == NetworkType.Btle || device.Network == NetworkType.Ant ||
                device.Network == NetworkType.CompuTrainer)
            {
                device.Connect();
            }
            else
            {
                Log("ConnectDevice does not know what to do for " + device.GetType().Name);
            }
        }

        public void DisconnectDevice(IDevice device)
        {
            device.Disconnect();
        }

        /// <summary>
        /// Each property returns a copy, so the lists can change during the loop without breaking
        /// enumeration. Devices that are disconnecting or already disconnected are not touched.
        /// </summary>
        public void DisconnectAll()
        {
            ConnectingDevices.ForEach(DisconnectDevice);
            ConnectedDevices.ForEach(DisconnectDevice);
            InterruptedDevices.ForEach(DisconnectDevice);
        }

        public void SetAntNetwork(AntNetworkType antNetwork)
        {
            // Before the switch, disconnected non-Android ANT devices are reported lost, using a
            // snapshot. The new type is then stored, so later InitAntConnector calls reuse it, and
            // applied.
            DisconnectedDevices.OfType<AbstractAntNonAndroidDevice>().ToArray().ForEach(d => _deviceDiscoveryTracking.DoDeviceLost(d, "ANT network is changing"));
            _antNetworkType = antNetwork;
            _antConnector.SetAntNetwork(antNetwork);
        }

        #region State Observables
        public IObservable<IDevice> DeviceConnecting => _deviceConnecting;
        public IObservable<IDevice> DeviceConnected => _deviceConnected;
        public IObservable<String> DeviceConnectError => _deviceConnectError;
        public IObservable<IDevice> DeviceDisconnected => _deviceDisconnected;
        public IObservable<IDevice> DeviceInterrupted => _deviceInterrupted;
        public IObservable<IDevice> DeviceStateChanged => _deviceStateChanged;
        /// <summary>
        /// Assigned once in the constructor from the CombineLatest of both ANT availability
        /// streams.
        /// </summary>
        public IObservable<Boolean> AntAvailable { get; }
        public IObservable<Boolean> BluegigaAvailable => _bluegigaHardwareConnector.IsAvailable;
        public IObservable<Boolean> BluetoothAvailable => _bluetoothHardwareConnector.IsAvailable;
        #endregion

        #region Device State Change handling
        /// <summary>
        /// Each Do* method follows the same order under the lock: clear the device from all
        /// buckets, add it to one, publish the specific event, then DoDeviceStateChanged. The
        /// nested lock in RemoveDeviceFromAllBuckets re-enters on the same thread.
        /// </summary>
        public void DoDeviceConnecting(IDevice device)
        {
            lock (_syncRoot)
            {
                RemoveDeviceFromAllBuckets(device);
                _connectingDevices.Add(device);
                _deviceConnecting.OnNext(device);
                DoDeviceStateChanged(device);
            }
        }

        public void DoDeviceConnected(IDevice device)
        {
            lock (_syncRoot)
            {
                RemoveDeviceFromAllBuckets(device);
                // Removal above works by reference, while this check compares Id. If a different
                // instance with the same Id is already connected, that instance stays and the new
                // one is not added, though handlers and subscribers still get the new one.
                if (_connectedDevices.All(d => d.Id != device.Id))
                {
                    _connectedDevices.Add(device);
                }
                // State handlers are notified before DeviceConnected subscribers and before the
                // general state change.
                _stateHandlers.ForEach(stateHandler => stateHandler.OnDeviceConnected(device));
                _deviceConnected.OnNext(device);
                DoDeviceStateChanged(device);
            }
        }

        /// <summary>
        /// Disconnecting has no dedicated subject. Observers see it only through
        /// DeviceStateChanged.
        /// </summary>
        public void DoDeviceDisconnecting(IDevice device)
        {
            lock (_syncRoot)
            {
                RemoveDeviceFromAllBuckets(device);
                _disconnectingDevices.Add(device);
                DoDeviceStateChanged(device);
            }
        }

        public void DoDeviceDisconnected(IDevice device)
        {
            lock (_syncRoot)
            {
                RemoveDeviceFromAllBuckets(device);
                _disconnectedDevices.Add(device);
                _deviceDisconnected.OnNext(device);
                DoDeviceStateChanged(device);
            }
        }

        public void DoDeviceInterrupted(IDevice device)
        {
            lock (_syncRoot)
            {
                RemoveDeviceFromAllBuckets(device);
                _interruptedDevices.Add(device);
                _deviceInterrupted.OnNext(device);
                DoDeviceStateChanged(device);
            }
        }

        /// <summary>
        /// Example: a device reporting Disconnected makes every handler receive
        /// OnDeviceNotConnected, while Connected or Invalid skips the handlers. DeviceStateChanged
        /// is published in every case.
        /// </summary>
        internal void DoDeviceStateChanged(IDevice device)
        {
            if (device.State != DeviceState.Invalid && device.State != DeviceState.Connected)
            {
                _stateHandlers.ForEach(stateHandler => stateHandler.OnDeviceNotConnected(device));
            }
            _deviceStateChanged.OnNext(device);
        }

        /// <summary>
        /// Available and not discovering only creates the adapter. Available while discovering
        /// calls DiscoverBluegigaDevices, which creates the adapter if it is missing. An
        /// unavailable value does nothing beyond the log.
        /// </summary>
        internal void DoBluegigaAvailableChanged(Boolean available)
        {
            Log($"Bluegiga Available Changed: {available}");
            if (available && !_isDiscovering)
            {
                InitBluegigaAdapter();
            }
            else if (available && _isDiscovering)
            {
                DiscoverBluegigaDevices();
            }
        }

        /// <summary>
        /// Follows the same rule as Bluegiga. Once discovery is on, DiscoverBluetoothDevices
        /// creates the adapter if needed and starts scanning.
        /// </summary>
        internal void DoBluetoothAvailableChanged(Boolean available)
        {
            Log($"Bluetooth Available Changed: {available}");
            if (available && !_isDiscovering)
            {
                InitBluetoothAdapter();
            }
            else if (available && _isDiscovering)
            {
                DiscoverBluetoothDevices();
            }
        }

        /// <summary>
        /// On an unavailable value the Android adapter is shut down but kept. A later
        /// InitAndroidAntAdapter returns early, while DiscoverAndroidAntDevices calls
        /// StartDiscovery on that same instance.
        /// </summary>
        internal void DoAndroidAntAvailableChanged(Boolean available)
        {
            Log($"Android ANT+ Available Changed: {available}");
            if (available && !_isDiscovering)
            {
                InitAndroidAntAdapter();
            }
            else if (available && _isDiscovering)
            {
                DiscoverAndroidAntDevices();
            }
            else
            {
                _androidAntAdapter?.Shutdown();
            }
        }

        internal void DoAntAvailableChanged(Boolean available)
        {
            Log($"ANT+ Available Changed: {available}");
            // When ANT becomes available, the connector is either set scanning or only
            // initialized, and the cleanup below is skipped.
            if (available)
            {
                // If we're discovering, start discovery
                if (_isDiscovering)
                {
                    DiscoverAntDevices();
                }
                // no need to discover, just initialize the ant connector.
                else
                {
                    InitAntConnector();
                }

                return;
            }

            // Else, cleanup
            var lostDevices = new List<IDevice>();
            lock (_syncRoot)
            {
                lostDevices.AddRange(_connectedDevices.Where(d => d.Network == NetworkType.Ant));
                lostDevices.AddRange(_connectingDevices.Where(d => d.Network == NetworkType.Ant));
                lostDevices.AddRange(_interruptedDevices.Where(d => d.Network == NetworkType.Ant));
                lostDevices.AddRange(_disconnectingDevices.Where(d => d.Network == NetworkType.Ant));
                lostDevices.AddRange(_disconnectedDevices.Where(d => d.Network == NetworkType.Ant));
            }
            lostDevices.ToList().ForEach(d =>
            {
                RemoveDeviceFromAllBuckets(d);
                _deviceDiscoveryTracking.DoDeviceLost(d, "ANT availability changed");
            });

            // The connector is shut down only after its devices have been cleared from the buckets
            // and reported lost.
            _antConnector?.Shutdown(AntShutdownReason.AntBecameUnavailable);
        }

        /// <summary>
        /// List.Remove drops the first entry equal to the device and has no effect where it is
        /// absent, so this can run for a device in any state.
        /// </summary>
        private void RemoveDeviceFromAllBuckets(IDevice device)
        {
            lock (_syncRoot)
            {
                _connectingDevices.Remove(device);
                _connectedDevices.Remove(device);
                _interruptedDevices.Remove(device);
                _disconnectedDevices.Remove(device);
                _disconnectingDevices.Remove(device);
            }
        }

        private void OnDeviceStateChanged(IDevice d)
        {
            Log($"Device State Changed - Type:{d.GetType().Name}, Name:{d.Name}, Id:{d.Id}, State:{d.State}");
        }
        #endregion

        /// <summary>
        /// Every message goes to TrackingLastFileLogger under the DeviceService category, not
        /// through the injected FileLogger.
        /// </summary>
        private static void Log(String message)
        {
            TrackingLastFileLogger.Log(message, "DeviceService", null);
        }
    }
}
