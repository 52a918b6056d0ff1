/*
 * Bridges the CoreBluetooth central manager to reactive streams. Advertisements from unregistered
 * peripherals are accumulated per device id until they carry enough information, then published on
 * AdvertisingDataReady. After RegisterDevice wraps that data in a PeripheralDevice, later
 * discovery, connect and disconnect callbacks are forwarded to it. All CoreBluetooth callbacks, Rx
 * scanning work and the one-second loss check share one dispatch queue, and the device
 * dictionaries are guarded by locking _createdDevices. Initialize must run before anything
 * happens, because it hooks the manager's events, starts the timer and subscribes the scan toggle
 * that StartDiscovery and StopDiscovery drive.
 */
using Foundation;
using CoreFoundation;
using CoreBluetooth;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.Bluetooth;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;

#nullable enable

namespace ElneTia.Devices.iOS.Bluetooth
{
    [Foundation.Preserve(AllMembers = true)]
    public class BluetoothHardwareConnector : IBluetoothHardwareConnector
    {
        private readonly IBluetoothRecorder _recorder;
        private readonly DispatchQueue _dispatchQueue;
        private readonly IScheduler _bluetoothScheduler;
        /// <summary>
        /// Peripherals seen but not yet registered, keyed by device id. RegisterDevice moves an
        /// entry out of here into _createdDevices.
        /// </summary>
        private readonly IDictionary<string, PeripheralAdvertisingData> _accumulatingForDiscovery = new Dictionary<string, PeripheralAdvertisingData>();
        private readonly IDictionary<string, PeripheralDevice> _createdDevices = new Dictionary<string, PeripheralDevice>();
        /// <summary>
        /// Whether loss has been reported for each registered id. RegisterDevice sets an entry for
        /// every id it adds to _createdDevices, which CheckStatus and the discovery handler rely on
        /// when they index this dictionary.
        /// </summary>
        private readonly IDictionary<string, bool> _deviceReportedLost = new Dictionary<string, bool>();
        /// <summary>
        /// Runs CheckStatus every second on the Bluetooth scheduler. It only starts inside
        /// Initialize, after the event handlers are attached.
        /// </summary>
        private readonly Timer _lostTimer;
        private readonly CBCentralManager _centralManager;
        private readonly IActionTracker _actionTracker;
        /// <summary>
        /// BehaviorSubject, so late subscribers get the current power state. It stays false until
        /// the queue reads the manager's state.
        /// </summary>
        private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);
        private readonly ISubject<AdvertisingData> _advertisingDataReady = new Subject<AdvertisingData>();
        private readonly ISubject<AdvertisingData> _advertisingDataLost = new Subject<AdvertisingData>();
        /// <summary>
        /// The caller's scan request, combined with availability in Initialize to decide whether to
        /// scan.
        /// </summary>
        private readonly BehaviorSubject<bool> _discoveryIsOn = new BehaviorSubject<bool>(false);
        /// <summary>
        /// When a silent-device event was last tracked for each id. TrackSilentDevice uses it to
        /// limit reports to one per timeout window.
        /// </summary>
        private readonly Dictionary<string, DateTime> _silentDevicesTracked = new Dictionary<string, DateTime>();

        public BluetoothHardwareConnector(IDeviceScheduler deviceScheduler, IBluetoothRecorder recorder, IActionTracker actionTracker)
        {
            _recorder = recorder;
            _actionTracker = actionTracker;
            _dispatchQueue = new DispatchQueue("com.elnetia.bluetooth");
            // Rx work on this scheduler is posted through DispatchAsync, so it runs on the same
            // queue as the CoreBluetooth callbacks.
            _bluetoothScheduler = new DispatchQueueSchedulerAdapter(deviceScheduler.GetSharedEventLooperScheduler(), _dispatchQueue.DispatchAsync);
            _lostTimer = new Timer(_bluetoothScheduler, state => CheckStatus(), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            // The manager is created with the dispatch queue, so its events are raised on that
            // queue.
            _centralManager = new CBCentralManager(_dispatchQueue);
        }

        public void OnOpenedDevicePage()
        {
        }

        public void Initialize()
        {
            // Scanning runs only while discovery is requested and Bluetooth is powered on.
            // SkipWhile drops the initial false values, so StopScan is never called before a first
            // scan. DistinctUntilChanged stops repeated scan calls. Example: StartDiscovery while
            // powered off gives false (skipped). Power on gives true and scanning starts. Power
            // off gives false and StopScan runs.
            _discoveryIsOn
                .Synchronize()
                .ObserveOn(_bluetoothScheduler)
                .CombineLatest(_isAvailable, 
                    (discoveryOn, isEnabled) => discoveryOn && isEnabled)
                .SkipWhile(enabled => !enabled)
                .DistinctUntilChanged()
                .Subscribe(enabled =>
                {
                    try
                    {
                        if (enabled)
                        {
                            TrackingLastFileLogger.Log($"Calling CBCentralManager ScanForPeripherals while in state {_centralManager.State}.", 
                                GetType().Name);
                            // Only cycling-related services are scanned for. AllowDuplicatesKey
                            // reports every advertisement packet, which the SeenCount counting in
                            // the discovery handler depends on.
                            _centralManager.ScanForPeripherals(
                                ServiceUuids.CyclingRelatedServices
                                    .Select(CBUUID.FromBytes)
                                    .ToArray(),
                                new PeripheralScanningOptions
                                {
                                    AllowDuplicatesKey = true
                                });
                        }
                        else
                        {
                            TrackingLastFileLogger.Log($"Calling CBCentralManager StopScan while in state {_centralManager.State}.", 
                                GetType().Name);
                            _centralManager.StopScan();
                        }
                    }
                    catch (Exception ex)
                    {
                        TrackingLastFileLogger.Log($"Exception {(enabled ? "enabling" : "disabling")} bluetooth scanning: {ex}.",
                                GetType().Name);
                    }
                });
            
            // Handlers are attached and the first state is read on the manager's queue, so they
            // are ordered with its callbacks. If the state is not yet known, a later UpdatedState
            // event corrects availability.
            _dispatchQueue.DispatchAsync(() => 
            {
                _centralManager.UpdatedState += CentralManagerReportedStateChange;
                _centralManager.DiscoveredPeripheral += CentralManagerReportedPeripheralDiscovered;
                _centralManager.ConnectedPeripheral += CentralManagerReportedPeripheralConnected;
                _centralManager.DisconnectedPeripheral += CentralManagerReportedPeripheralDisconnected;
                _centralManager.FailedToConnectPeripheral += CentralManagerReportedPeripheralFailedtoConnect;
                _isAvailable.OnNext(_centralManager.State == CBCentralManagerState.PoweredOn);
                _lostTimer.Start();
            });
        }

        public void StartDiscovery()
        {
            _discoveryIsOn.OnNext(true);
        }

        public void StopDiscovery()
        {
            _discoveryIsOn.OnNext(false);
        }
        
        public void ConnectDevice(AbstractBluetoothDevice device)
        {
            lock(_createdDevices)
            {
                // Only RegisterDevice adds ids here, so connecting a device that was never
                // registered throws.
                if(!_createdDevices.ContainsKey(device.Id))
                {
                    throw new Exception("ConnectDevice was called for a unrecognized device " + device.Id + ".");
                }
                
                _createdDevices[device.Id].Connect();
            }
        }

        public bool DisconnectDevice(AbstractBluetoothDevice device)
        {
            lock(_createdDevices)
            {
                if(!_createdDevices.ContainsKey(device.Id))
                {
                    throw new Exception("DisconnectDevice was called for a unrecognized device " + device.Id + ".");
                }

                _createdDevices[device.Id].Disconnect();

                // Returns true whenever the device is known; unknown ids throw instead of
                // returning false.
                return true;
            }
        }

        public void RegisterDevice(AbstractBluetoothDevice device)
        {
            lock(_createdDevices)
            {
                // A duplicate registration is only logged. The code then continues and replaces
                // the device if accumulated data exists.
                if (_createdDevices.ContainsKey(device.Id))
                {
                    TrackingLastFileLogger.Log("Unexpected error received RegisterDevice call for $" + device.Id + 
                        " which is already registered.",
                        GetType().Name);
                }
                
                if (_accumulatingForDiscovery.ContainsKey(device.Id))
                {
                    var peripheralBeingDiscovered = _accumulatingForDiscovery[device.Id];
                    _accumulatingForDiscovery.Remove(device.Id);
                    _deviceReportedLost[device.Id] = false;
                    // The loss callback reports AdvertisingDataLost once per loss by setting the
                    // flag. The discovery handler clears the flag and re-announces the device when
                    // it is seen again.
                    _createdDevices[device.Id] = new PeripheralDevice(device, _centralManager,
                        peripheralBeingDiscovered.Peripheral, peripheralBeingDiscovered.AdvertisingData,
                        _bluetoothScheduler,
                        () =>
                        {
                            if (!_deviceReportedLost[device.Id])
                            {
                                _deviceReportedLost[device.Id] = true;
                                _advertisingDataLost.OnNext(peripheralBeingDiscovered.AdvertisingData); 
                            }
                        }, _recorder);
                }
                else
                {
                    TrackingLastFileLogger.Log("Unexpected error: received RegisterDevice call for $" + device.Id + 
                        " which was not being tracked by this hardware connector.",
                        GetType().Name);
                }
            }
        }
        
        public IObservable<bool> IsAvailable => _isAvailable;
        public IObservable<AdvertisingData> AdvertisingDataReady => _advertisingDataReady;
        public IObservable<AdvertisingData> AdvertisingDataLost => _advertisingDataLost;

        private void CheckStatus()
        {
            lock (_createdDevices)
            {
                // Devices with no data since this instant count as silent. Example: with a timeout
                // of 10 seconds at 12:00:30, the threshold is 12:00:20.
                var threshold = DateTime.UtcNow.AddSeconds(-Constants.DeviceLostTimeoutInSeconds);

                // Devices already reported lost are skipped until they are rediscovered.
                foreach (var peripheral in _createdDevices
                    .Where(kvp => !_deviceReportedLost[kvp.Key])
                    .Select(kvp => kvp.Value))
                {
                    peripheral.CheckIfLostForMasterTimer(threshold);
                    // Only connected devices are reported as silent; each one still gets the loss
                    // check above.
                    if (peripheral.IsConnected && threshold >= peripheral.LastRecvData)
                    {
                        TrackSilentDevice(peripheral.Id, peripheral.GetDeviceInfo(), threshold);
                    }
                }
            }
        }

        private void TrackSilentDevice(string deviceId, string deviceInfo, DateTime threshold)
        {
            // Reports if this id was never tracked or its last report is at least one timeout old.
            // Example: with a 10 s timeout and a report at 12:00:21, the check at 12:00:30
            // (threshold 12:00:20) skips it, and the check at 12:00:31 (threshold 12:00:21)
            // reports again. This runs under CheckStatus's lock.
            if (!_silentDevicesTracked.ContainsKey(deviceId) ||
                threshold >= _silentDevicesTracked[deviceId])
            {
                _actionTracker.Track(new SilentDevice(deviceInfo));
                _silentDevicesTracked[deviceId] = DateTime.UtcNow;
            }
        }

        private void CentralManagerReportedPeripheralDiscovered(object? sender, CBDiscoveredPeripheralEventArgs e)
        {
            if (e.Peripheral == null)
            {
                return;
            }
            
            var deviceId = e.Peripheral.GetDeviceId();
            // Service UUIDs and local name are optional in an advertisement; the name is null when
            // absent.
            var cbuuids = NSArray.FromArray<CBUUID>(e.AdvertisementData[CBAdvertisement.DataServiceUUIDsKey] as NSArray);
            var name = (e.AdvertisementData[CBAdvertisement.DataLocalNameKey] as NSString)?.ToString();

            // Every advertisement is recorded before any filtering, including those from
            // registered devices.
            _recorder.Record(e, name, cbuuids);

            lock (_createdDevices)
            {
                if (_createdDevices.ContainsKey(deviceId))
                {
                    var newlyConnected = _createdDevices[deviceId];
                    // A registered device that had been reported lost is announced as ready again
                    // and its flag cleared. It then gets the peripheral and RSSI.
                    if (_deviceReportedLost[deviceId])
                    {
                        _deviceReportedLost[deviceId] = false;
                        _advertisingDataReady.OnNext(newlyConnected.AdvertisingData);
                    }
                    newlyConnected.CentralManagerSaysDiscovered(e.Peripheral, e.RSSI.SByteValue);
                    return;
                }            

                if (!_accumulatingForDiscovery.ContainsKey(deviceId))
                {
                    _accumulatingForDiscovery.Add(deviceId, new PeripheralAdvertisingData(e.Peripheral));
                }
                var peripheralBeingDiscovered = _accumulatingForDiscovery[deviceId];
                peripheralBeingDiscovered.Peripheral.AssertIsSameAs(e.Peripheral);
                // An empty name never overwrites a name seen in an earlier packet.
                if (!string.IsNullOrEmpty(name))
                {
                    peripheralBeingDiscovered.AdvertisingData.Name = name;
                }
                peripheralBeingDiscovered.SeenCount++;
                cbuuids?.ForEach(service => peripheralBeingDiscovered.AdvertisingData.AddService(service.Data.ToArray()));
                // Because duplicates are reported, eight packets from one device mark the
                // threshold as reached.
                if (peripheralBeingDiscovered.SeenCount >= 8)
                {
                    peripheralBeingDiscovered.AdvertisingData.ReachedPacketThreshold = true;
                }

                if (!peripheralBeingDiscovered.AdvertisingData.HasEnoughInformationToTryCreatingDevice())
                {
                    return;
                }

                // While the check passes, the same AdvertisingData is published again on each
                // later packet until RegisterDevice removes the entry.
                _advertisingDataReady.OnNext(peripheralBeingDiscovered.AdvertisingData);
            }
        }

        private void CentralManagerReportedStateChange(object? sender, EventArgs e)
        {
            TrackingLastFileLogger.Log($"Reported the Bluetooth network has state {_centralManager.State}.", "CBCentralManager");
            // Any state other than PoweredOn tells every registered device that Bluetooth is
            // unavailable before pushing false. The scan pipeline turns that false into StopScan.
            if (_centralManager.State != CBCentralManagerState.PoweredOn)
            {
                lock(_createdDevices)
                {
                    foreach (var kvp in _createdDevices)
                    {
                        kvp.Value.CentralManageSaysBluetoothIsUnavailable();
                    }
                }
                _isAvailable.OnNext(false);
            }
            else
            {
                _isAvailable.OnNext(true);
            }
        }
        
        private void CentralManagerReportedPeripheralConnected(object? sender, CBPeripheralEventArgs e)
        {
            var deviceId = e.Peripheral.GetDeviceId();
            LogPeripheralEvent(deviceId, e.Peripheral.State, "Ready to open characteristics");
            // Connections for ids that are not registered are dropped by DoWhileDevicesLocked.
            DoWhileDevicesLocked(deviceId, pd => pd.CentralManagerSaysConnected(e.Peripheral));
        }

        private void CentralManagerReportedPeripheralDisconnected(object? sender, CBPeripheralErrorEventArgs e)
        {
            var deviceId = e.Peripheral.GetDeviceId();
            // A timeout is detected by matching both the error domain and the code of
            // ConnectionTimeout. A null error is a normal disconnect, and any other error counts
            // as unexpected.
            var isTimeoutError = e.Error != null &&
                e.Error.Domain.Equals(CBError.ConnectionTimeout.GetDomain()) &&
                e.Error.Code == (nint)(long)CBError.ConnectionTimeout;

            var wasUnexpectedError = (e.Error != null && !isTimeoutError);
                
            if (isTimeoutError)
            {
                LogPeripheralEvent(deviceId, e.Peripheral.State, "Reported peripheral as disconnected due to timeout.");
            }
            else if (e.Error != null)
            {
                LogPeripheralEvent(deviceId, e.Peripheral.State, "Reported peripheral as disconnected with error '" + e.Error.ToLogString() + "'.");
            }
            else
            {
                LogPeripheralEvent(deviceId, e.Peripheral.State, "Reported peripheral resource as disconnected.");
            }
            
            DoWhileDevicesLocked(deviceId, pd => pd.CentralManagerReportedPeripheralClosed(isTimeoutError, wasUnexpectedError));
        }

        private void CentralManagerReportedPeripheralFailedtoConnect(object? sender, CBPeripheralErrorEventArgs e)
        {
            var deviceId = e.Peripheral.GetDeviceId();
            LogPeripheralEvent(deviceId, e.Peripheral.State, "Reported peripheral has failed to connect with error '" + e.Error.ToLogString() + "'.");
            DoWhileDevicesLocked(deviceId, pd => pd.CentralManagerReportedFailedToConnect());
        }

        private void DoWhileDevicesLocked(string deviceId, Action<PeripheralDevice> action)
        {
            lock(_createdDevices)
            {
                // Events for unregistered ids are ignored silently, and the action runs under the
                // same lock as registration.
                if (!_createdDevices.ContainsKey(deviceId))
                {
                    return;
                }

                action(_createdDevices[deviceId]);
            }
        }

        private void LogPeripheralEvent(string deviceId, CBPeripheralState state, string message)
        {
            var centralManagerState = "";
            // The manager state is added to the log only when it is not powered on.
            if (_centralManager.State != CBCentralManagerState.PoweredOn)
            {
                centralManagerState = $" and central manager state {_centralManager.State}";
            }
            
            TrackingLastFileLogger.Log($"{message} for device {deviceId} with peripheral state {state}{centralManagerState}.",
                GetType().Name);
        }
    }
}
