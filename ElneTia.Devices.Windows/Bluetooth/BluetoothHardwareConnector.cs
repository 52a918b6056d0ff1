/*
 * Connects the Windows Bluetooth LE advertisement watcher and device watcher to observable streams
 * of advertising data and to per-device proxies keyed by a hex address string. Each received
 * advertisement is recorded. It then either refreshes a tracked proxy or is added to a pending
 * AdvertisingData entry until that entry holds enough information to create a proxy. A timer built
 * with one-second values and started by Initialize polls adapter availability. On a change, it
 * restarts the watchers during discovery or disconnects every proxy, and it drops proxies that
 * report they should be lost. Both device dictionaries are read and changed under the _sync lock,
 * and StartDiscovery attaches the watcher handlers that feed everything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.Bluetooth;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Interfaces;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Enumeration;

namespace ElneTia.Devices.Windows.Bluetooth
{
    public partial class BluetoothHardwareConnector : IBluetoothHardwareConnector, IDisposable
    {
        /// <summary>
        /// Starts in passive mode; StartActiveScan switches it to active for a 15-second window and
        /// ActiveScanCompleted switches it back.
        /// </summary>
        private readonly BluetoothLEAdvertisementWatcher _advertisementWatcher;
        /// <summary>
        /// Emits when a tracked device is seen again, or once when an untracked device first
        /// gathers enough information to become a proxy.
        /// </summary>
        private readonly ISubject<AdvertisingData> _advertisingDataReady = new Subject<AdvertisingData>();
        /// <summary>
        /// Emits a proxy's advertising data when the proxy is judged lost or when Bluetooth becomes
        /// unavailable.
        /// </summary>
        private readonly ISubject<AdvertisingData> _advertisingDataLost = new Subject<AdvertisingData>();
        /// <summary>
        /// A BehaviorSubject, so new subscribers get the latest availability at once; it stays
        /// false until the timer first sees a change.
        /// </summary>
        private readonly ISubject<bool> _isAvailableSubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Serializes the advertisement callback, the timer's proxy walks, the active-scan start
        /// and stop, and the public connect, disconnect and register calls.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Pending advertising data for devices with no proxy yet, keyed by the same hyphenated hex
        /// id as _elneTiaDevices; an id being present also marks it as already seen, which is what
        /// stops repeat active scans for it.
        /// </summary>
        private readonly IDictionary<string, AdvertisingData> _advertisingData = new Dictionary<string, AdvertisingData>();

        /// <summary>
        /// Last availability value published; each tick compares against it so the subject only
        /// emits on a change.
        /// </summary>
        private bool _isAvailable;
        private readonly DeviceWatcher _deviceWatcher;
        /// <summary>
        /// Proxies for devices that gathered enough advertising data; ConnectDevice,
        /// DisconnectDevice and RegisterDevice only act on ids present here.
        /// </summary>
        private readonly IDictionary<string, BluetoothDeviceProxy> _elneTiaDevices = new Dictionary<string, BluetoothDeviceProxy>();
        /// <summary>
        /// Set by StartDiscovery; the timer only restarts watchers and checks for lost devices
        /// while it is true.
        /// </summary>
        private bool _isScanning;
        private readonly IFileLogger _logger;
        private readonly Studio.Bluetooth.IBluetoothRecorder _recorder;
        private readonly IActionTracker _actionTracker;

        private readonly Timer _masterTimer;
        /// <summary>
        /// Non-null while an active-scan window is running.
        /// </summary>
        private System.Timers.Timer _activeScanTimeout;
        
        public BluetoothHardwareConnector(IDeviceScheduler deviceScheduler, IFileLogger logger, Studio.Bluetooth.IBluetoothRecorder recorder, IActionTracker actionTracker)
        {
            // Logger and recorder are required; the action tracker may be null and is handed to
            // each new proxy as given.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _recorder = recorder ?? throw new ArgumentNullException(nameof(recorder));
            _actionTracker = actionTracker;

            WriteLog("Loaded");

            _deviceWatcher = CreateDeviceWatcher();
            // Passive scanning only listens, while active scanning also requests scan responses,
            // which can carry extra fields such as the local name.
            _advertisementWatcher = new BluetoothLEAdvertisementWatcher()
            {
                ScanningMode = BluetoothLEScanningMode.Passive
            };
            // Null thresholds and a zero sampling interval pass received advertisements through
            // without signal-strength filtering or sampling.
            _advertisementWatcher.SignalStrengthFilter = new BluetoothSignalStrengthFilter
            {
                InRangeThresholdInDBm = null,
                OutOfRangeThresholdInDBm = null,
                OutOfRangeTimeout = null,
                SamplingInterval = TimeSpan.FromSeconds(0)
            };

            var scheduler = deviceScheduler.GetTaskPoolScheduler();
            // The callback runs on the task pool scheduler, so MasterTimer runs off the caller's
            // thread and takes _sync where it walks the proxies.
            _masterTimer = new Timer(scheduler, _ => MasterTimer(), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void OnOpenedDevicePage()
        {
            // Forces a 15-second active scan unless one is already running.
            StartActiveScan();
        }

        private void StartActiveScan()
        {
            lock (_sync)
            {
                WriteLog("StartActiveScan - starting active scan", null, nameof(StartActiveScan));
                _advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Active;

                // A running window is not extended; repeated calls while the timer exists only set
                // the mode again.
                if (_activeScanTimeout == null)
                {
                    // System.Timers.Timer defaults to AutoReset, so ActiveScanCompleted stops it
                    // itself to make the window fire once.
                    _activeScanTimeout = new System.Timers.Timer()
                    {
                        Interval = 15000
                    };
                    _activeScanTimeout.Elapsed += ActiveScanCompleted;
                    _activeScanTimeout.Start();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the window elapses; detaching the handler and nulling
        /// the field lets the next unseen device or page open start a fresh window.
        /// </summary>
        private void ActiveScanCompleted(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_sync)
            {
                WriteLog("ActiveScanCompleted - stopping active scan, going passive", null, nameof(ActiveScanCompleted));
                _advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Passive;
                _activeScanTimeout.Stop();
                _activeScanTimeout.Elapsed -= ActiveScanCompleted;
                _activeScanTimeout = null;
            }
        }

        public IObservable<AdvertisingData> AdvertisingDataLost => _advertisingDataLost;
        public IObservable<AdvertisingData> AdvertisingDataReady => _advertisingDataReady;
        public IObservable<bool> IsAvailable => _isAvailableSubject;

        private static DeviceWatcher CreateDeviceWatcher()
        {
            string selector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
            var requestedProperties = new[] { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.SignalStrength" };
            return DeviceInformation.CreateWatcher(selector, requestedProperties, DeviceInformationKind.AssociationEndpoint);
        }

        private static void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args) { }

        private void AdvertisementWatcherStopped(BluetoothLEAdvertisementWatcher sender,
            BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
            // Only logs the stop error; the watcher is started again only by the availability
            // check on a transition to available.
            WriteLog($"{nameof(AdvertisementWatcherStopped)} Error: {args.Error}");
        }

        private void AdvertisementWatcherReceivedData(BluetoothLEAdvertisementWatcher sender,
            BluetoothLEAdvertisementReceivedEventArgs args)
        {
            try
            {
                lock (_sync)
                {
                    // Every advertisement is recorded before any filtering here; the Record
                    // extension skips empty advertisements and swallows its own errors.
                    _recorder.Record(args);
                    
                    var bluetoothAddress = args.BluetoothAddress;
                    var name = string.Copy(args.Advertisement.LocalName);
                    var rssi = args.RawSignalStrengthInDBm;
                    var dataSections = args.Advertisement.DataSections.GetServices();

                    // Formats the low six bytes of the 64-bit address in BitConverter byte order;
                    // on a little-endian machine 0x0000AABBCCDDEEFF gives "FF-EE-DD-CC-BB-AA".
                    var deviceId = BitConverter.ToString(BitConverter.GetBytes(bluetoothAddress), 0, 6);
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        return;
                    }

                    // Known proxies are refreshed; any other id goes to the pending path, which
                    // may promote it to a proxy.
                    if (_elneTiaDevices.ContainsKey(deviceId))
                    {
                        TrackedDeviceFound(_elneTiaDevices[deviceId], rssi, dataSections);
                    }
                    else
                    {
                        UntrackedDeviceFound(deviceId, bluetoothAddress, name, rssi, dataSections);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the advertisement dropped, so the error does not
                // leave the watcher's event callback.
                WriteLog("Unforeseen exception", ex);
            }
        }

        public void ConnectDevice(AbstractBluetoothDevice device)
        {
            BluetoothDeviceProxy deviceProxy;

            // The proxy is looked up under the lock but connected outside it, so a slow connect
            // does not block advertisement handling or the timer.
            lock (_sync)
            {
                if (!_elneTiaDevices.ContainsKey(device.Id))
                {
                    WriteLog($"Request to connect un-tracked device '{device.Id}'");
                    return;
                }

                deviceProxy = _elneTiaDevices[device.Id];
            }

            deviceProxy.ConnectDevice();
        }

        public void Dispose()
        {
            StopWatchers();
            _masterTimer?.Dispose();
        }

        public bool DisconnectDevice(AbstractBluetoothDevice device)
        {
            lock (_sync)
            {
                // Unknown devices are still told they are disconnected; both branches return true.
                if (!_elneTiaDevices.ContainsKey(device.Id))
                {
                    device.OnDisconnected();
                    return true;
                }

                _elneTiaDevices[device.Id].DisconnectDeviceUserRequested();
                return true;
            }
        }

        public void Initialize()
        {
            // Polling begins only here, independently of StartDiscovery.
            _masterTimer.Start(null);
        }

        private void MasterTimer()
        {
            MasterTimerAvailabilityCheck();
            // Lost-device checks run only while Bluetooth is available and discovery has started,
            // so proxies are not timed out while nothing could be received.
            if (!_isAvailable || !_isScanning)
            {
                return;
            }

            MasterTimerLostDeviceCheck();
        }

        private void MasterTimerAvailabilityCheck()
        {
            if (_advertisementWatcher == null || _deviceWatcher == null)
            {
                WriteLog(
                $"Bluetooth Availability error: _advertisementWatcher is null:{_advertisementWatcher == null}, _deviceWatcher is null: {_deviceWatcher == null }");
                return;
            }

            // A started watcher counts as available; otherwise the WMI query decides, so a stopped
            // watcher alone does not mean Bluetooth is gone.
            bool isAvailable = _advertisementWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started;
            if (!isAvailable)
            {
                isAvailable = WindowsBluetooth.IsAvailable();
            }

            // Restarts and teardown below happen only on a transition; ticks with an unchanged
            // value return here.
            if (_isAvailable == isAvailable)
            {
                return;
            }
            
            WriteLog($"Bluetooth Availability Change: IsAvailable:{isAvailable}, WasAvailable:{_isAvailable}");

            _isAvailable = isAvailable;
            _isAvailableSubject.OnNext(isAvailable);

            // On becoming available during discovery, each watcher not already in Started status
            // is started again.
            if (_isAvailable && _isScanning)
            {
                if (_advertisementWatcher?.Status != BluetoothLEAdvertisementWatcherStatus.Started)
                {
                    WriteLog($"Restarting Advertisement Watcher. Status:{_advertisementWatcher?.Status}");
                    _advertisementWatcher.Start();
                }

                if (_deviceWatcher.Status != DeviceWatcherStatus.Started)
                {
                    WriteLog($"Restarting Device Watcher. Status:{_deviceWatcher?.Status}");

                    _deviceWatcher.Start();
                }
            }

            if (_isAvailable)
            {
                return;
            }

            // On becoming unavailable, the advertisement watcher stops, the active-scan window is
            // dropped, and the device watcher is stopped only from the two statuses where Stop is
            // valid.
            _advertisementWatcher.Stop();
            _activeScanTimeout?.Stop();
            _activeScanTimeout = null;
            if (_deviceWatcher.Status == DeviceWatcherStatus.Started ||
                _deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                _deviceWatcher.Stop();
            }

            lock (_sync)
            {
                // Every proxy is reported lost and disconnected but stays in _elneTiaDevices, so
                // advertisements after recovery go to TrackedDeviceFound.
                foreach (var deviceProxy in _elneTiaDevices.Values)
                {
                    _advertisingDataLost.OnNext(deviceProxy.AdvertisingData);
                    deviceProxy.DisconnectDeviceBluetoothUnavailable();
                }
            }
        }

        private void MasterTimerLostDeviceCheck()
        {
            lock (_sync)
            {
                // ShouldBeLost is decided by each proxy; lost proxies are not removed, so a later
                // advertisement from the same address is handled as tracked.
                foreach (var deviceProxy in
                    _elneTiaDevices.Values.Where(deviceProxy => deviceProxy.ShouldBeLost))
                {
                    WriteLog("DeviceLost");
                    deviceProxy.DisconnectDeviceBluetoothUnavailable();
                    _advertisingDataLost.OnNext(deviceProxy.AdvertisingData);
                }
            }
        }

        public void RegisterDevice(AbstractBluetoothDevice device)
        {
            lock (_sync)
            {
                // Registration for an id with no proxy is ignored without logging.
                if (!_elneTiaDevices.ContainsKey(device.Id))
                {
                    return;
                }

                _elneTiaDevices[device.Id].RegisterDevice(device);
                WriteLog("Registered device");
            }
        }

        // ReSharper disable once FunctionComplexityOverflow
        public void StartDiscovery()
        {
            // Set before the watchers start so the timer's restart and lost-device logic apply as
            // soon as discovery begins.
            _isScanning = true;

            _deviceWatcher.Updated += DeviceWatcher_Updated;
            _advertisementWatcher.Received += AdvertisementWatcherReceivedData;
            _advertisementWatcher.Stopped += AdvertisementWatcherStopped;

            _deviceWatcher.Start();
            _advertisementWatcher.Start();
        }

        public void StopDiscovery()
        {
            StopWatchers();
        }

        private void TrackedDeviceFound(BluetoothDeviceProxy deviceProxy, short rssi,
            List<byte[]> data)
        {
            try
            {
                // Services from this packet are added to the proxy's existing data before it is
                // republished, then the proxy gets the latest signal strength.
                data.ForEach(deviceProxy.AdvertisingData.AddService);
                _advertisingDataReady.OnNext(deviceProxy.AdvertisingData);
                deviceProxy?.DeviceSeen(rssi);
            }
            catch (Exception e)
            {
                // Errors go to the shared last-instance logger rather than this class's logger,
                // and the packet is dropped.
                ElneTia.TrackingLastFileLogger.LastInstance?.WriteLine(e.ToString(), "BluetoothHardwareConnector");
            }
            
        }

        // ReSharper disable once FunctionComplexityOverflow
        // ReSharper disable once CyclomaticComplexity
        private void UntrackedDeviceFound(string deviceId, ulong bluetoothAddress, string name, short rssi,
            List<byte[]> dataSections)
        {
            // The caller already holds _sync; C# lock is reentrant on the same thread, so this
            // does not deadlock.
            lock (_sync)
            {
                try
                {
                    // Only an id never seen before triggers an active scan, and only while no
                    // window is running.
                    if (_activeScanTimeout == null && !_advertisingData.ContainsKey(deviceId))
                    {
                        WriteLog("Found previously unseen device, starting active scan, " + deviceId);
                        StartActiveScan();
                    }
                    // The first packet for an id creates and stores the entry through the
                    // assignment inside the conditional; later packets update it.
                    var advertisingData = _advertisingData.ContainsKey(deviceId)
                        ? _advertisingData[deviceId]
                        : _advertisingData[deviceId] = new AdvertisingData(deviceId, null);

                    // Convert.ToSByte throws OverflowException for a value outside -128 to 127,
                    // which the catch below logs.
                    advertisingData.Rssi = Convert.ToSByte(rssi);
                    dataSections.ForEach(advertisingData.AddService);

                    // Due to isses with BLE Update messages not containing the local name information.
                    if (string.IsNullOrEmpty(advertisingData.Name) && !string.IsNullOrEmpty(name))
                    {
                        advertisingData.Name = name;
                    }

                    // Until the accumulated data is judged sufficient, packets only grow the
                    // pending entry.
                    if (!advertisingData.HasEnoughInformationToTryCreatingDevice())
                    {
                        return;
                    }

                    // A proxy is created and AdvertisingDataReady fires here once per id; later
                    // packets for it reach TrackedDeviceFound instead.
                    if (!_elneTiaDevices.ContainsKey(deviceId))
                    {
                        var deviceProxy =
                            new BluetoothDeviceProxy(bluetoothAddress, advertisingData, _recorder, _actionTracker);

                        WriteLog(
                            $"Adding previously untracked device.  ServiceCount:{advertisingData.Services?.Count}, deviceId {deviceId}, bleAddress: {bluetoothAddress}, name: {name}");

                        _elneTiaDevices.Add(deviceId, deviceProxy);
                        _advertisingDataReady.OnNext(advertisingData);
                    }
                }
                catch (Exception e)
                {
                    ElneTia.TrackingLastFileLogger.LastInstance?.WriteLine(e.ToString(), "BluetoothHardwareConnector");
                }
            }
        }

        /// <summary>
        /// A null exception adds nothing after the period, and the line is tagged with the calling
        /// member's name unless one is passed.
        /// </summary>
        private void WriteLog(string message, Exception ex = null, [CallerMemberName] string methodName = "")
        {
            _logger.WriteLine($"{message}. {ex}", methodName);
        }
    }
}
