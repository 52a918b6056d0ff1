/*
 * Connects a CoreBluetooth peripheral to an AbstractBluetoothDevice by walking Bluetooth discovery
 * one level at a time. StartDiscovery requests the device's services. The service callback
 * requests the characteristics it recognizes in each service, and the characteristic callback
 * wraps every match in a CharacteristicConnector that reports back when it connects or fails. Once
 * every remaining characteristic is optional and every connector is connected, the discovery
 * timeout is cancelled and the device is told it is connected. A discovery timeout, an exception
 * during service handling or a failed required characteristic runs Cleanup and then disconnects
 * the device, while a second timer polls RSSI and forwards readings to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreBluetooth;
using Foundation;
using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Devices.Studio.Bluetooth;
using ElneTia.Extensions;

namespace ElneTia.Devices.iOS.Bluetooth
{
    class DevicePeripheralConnector
    {
        readonly CBPeripheral _peripheral;
        private readonly System.Reactive.Concurrency.IScheduler _bluetoothScheduler;
        private readonly IBluetoothRecorder _recorder;
        /// <summary>
        /// Starts as a copy of all the device's characteristics; entries are removed as matching
        /// CoreBluetooth characteristics are found, so whatever is left has not been discovered
        /// yet.
        /// </summary>
        private readonly IList<ICharacteristic> _unconnectedCharacteristics;
        private readonly Timer _discoveryTimeout;
        /// <summary>
        /// Holds one connector per discovered characteristic; Cleanup disposes and clears them.
        /// </summary>
        private readonly IList<CharacteristicConnector> _characteristicConnectors = new List<CharacteristicConnector>();
        private readonly Timer _rssiTimer;
        private readonly byte[] _deviceIdAsBytes;

        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();
        /// <summary>
        /// Seeded with the creation time, so a new subscriber receives a timestamp at once.
        /// </summary>
        private readonly System.Reactive.Subjects.ISubject<DateTime> _lastRecvData = new System.Reactive.Subjects.BehaviorSubject<DateTime>(DateTime.UtcNow);
        public System.IObservable<DateTime> LastRecvData
        {
            get { return _lastRecvData; }
        }

        public DevicePeripheralConnector(AbstractBluetoothDevice device, CBPeripheral peripheral, System.Reactive.Concurrency.IScheduler bluetoothScheduler, IBluetoothRecorder recorder)
        {
            Device = device;
            // Kept as bytes and formatted with BitConverter.ToString, giving hyphen-separated hex
            // such as "0A-1B-…", as the device id passed to the recorder.
            _deviceIdAsBytes = peripheral.Identifier.GetBytes();
            _peripheral = peripheral;
            _bluetoothScheduler = bluetoothScheduler;
            _recorder = recorder;
            _unconnectedCharacteristics = Device.AllCharacteristics.ToList();
            // Has a due time and a null period, so it fires once; the countdown begins only when
            // StartDiscovery calls Start.
            _discoveryTimeout = new Timer(
                bluetoothScheduler,
                (_) => OnDiscoveryTimeout(),
                TimeSpan.FromSeconds(Constants.BluetoothDeviceConnectionTimeoutInSeconds),
                null
            );

            // The zero due time makes the first RSSI read happen as soon as StartDiscovery starts
            // the timer, then repeats every interval.
            _rssiTimer = new Timer(
                bluetoothScheduler,
                _ => RequestReadRssi(),
                TimeSpan.Zero,
                TimeSpan.FromSeconds(Constants.RssiQueryIntervalInSeconds)
            );

            // These handlers are detached only in Cleanup, so the connector stays attached to the
            // peripheral until Cleanup runs.
            _peripheral.DiscoveredService += PeripheralReportedDiscoveredServices;
            _peripheral.DiscoveredCharacteristic += PeripheralReportedDiscoveredCharacteristic;
            _peripheral.RssiUpdated += RssiUpdated;
            _peripheral.RssiRead += RssiRead;
        }

        void RequestReadRssi()
        {
            _recorder.RecordGetRssi(System.BitConverter.ToString(_deviceIdAsBytes));
            _peripheral.ReadRSSI();
        }

        /// <summary>
        /// Every callback is recorded, errors included, but the value is forwarded to the device
        /// only when no error is reported.
        /// </summary>
        void RssiUpdated(object sender, NSErrorEventArgs e)
        {
            _recorder.Record(_peripheral?.RSSI?.SByteValue, System.BitConverter.ToString(_deviceIdAsBytes), e?.Error);

            if (e != null && e.Error == null)
            {
                UpdateRssi(_peripheral?.RSSI);
            }
        }

        void RssiRead(object sender, CBRssiEventArgs e)
        {
            _recorder.Record(e?.Rssi?.SByteValue, System.BitConverter.ToString(_deviceIdAsBytes), e?.Error);

            if (e != null && e.Error == null)
            {
                UpdateRssi(e.Rssi);
            }
        }

        void UpdateRssi(NSNumber rssi)
        {
            if (Device != null && rssi != null)
            {
                // The RSSI is passed on as a signed byte, since readings are negative dBm values
                // such as -60.
                Device.NotifyRssiDataReceived(rssi.SByteValue);
            }
        }

        internal AbstractBluetoothDevice Device { get; }

        public void StartDiscovery()
        {
            // Service UUIDs are used in their stored byte order, whereas characteristic UUIDs are
            // reversed before they are given to CoreBluetooth.
            var cbuuids = Device.ServiceUuids.Select(CBUUID.FromBytes).ToArray();
            _recorder.RecordGetServices(Device.ServiceUuids.ToArray(), System.BitConverter.ToString(_deviceIdAsBytes));
            _peripheral.DiscoverServices(cbuuids);
            _rssiTimer.Start(null);
            _discoveryTimeout.Start(null);
        }

        public void OnDiscoveryTimeout()
        {
            var undiscoveredRequiredCharacteristics = _unconnectedCharacteristics.Where(c => !c.IsOptional).ToArray();
            // Lists the connectors created so far that have not finished connecting.
            var unconnectedSupportedCharacteristics = _characteristicConnectors.Where(c => !c.IsConnected && !c.IsConnected).ToArray();
            var reasons = new List<string>();
            if (undiscoveredRequiredCharacteristics.Any())
            {
                reasons.Add(
                    " with undiscovered required characteristics " + string.Join(", ",
                        undiscoveredRequiredCharacteristics.Select(c => c.GetType().Name)));
            }

            if (unconnectedSupportedCharacteristics.Any())
            {
                reasons.Add(
                    " with unconnected required characteristics " + string.Join(", ",
                        unconnectedSupportedCharacteristics.Select(c => c.GetType().Name)));
            }

            // With both reasons present the message reads "discovery timed out  with undiscovered
            // required characteristics A, B and with unconnected required characteristics C."
            LogWithPrefix("discovery timed out " + string.Join(" and", reasons) + ".");
            OnFailure();
        }

        private void PeripheralReportedDiscoveredServices(object sender, NSErrorEventArgs e)
        {
            try
            {
                _recorder.Record(_peripheral.Services, System.BitConverter.ToString(_deviceIdAsBytes), e.Error);
                if (e.Error != null)
                {
                    LogWithPrefix("DiscoveredService saw error '" + e.Error.ToLogString() + "'.");
                    Device.Disconnect();
                }

                if (_peripheral.Services == null)
                {
                    LogWithPrefix("DiscoveredService reported null for services.");
                    Device.Disconnect();
                    return;
                }

                foreach (var service in _peripheral.Services)
                {
                    // Each service's raw UUID bytes are compared against each characteristic's
                    // ServiceUuid to pick the characteristics to request for that service.
                    var serviceUuid = service.UUID.Data.ToArray();
                    var recognizedCharacteristics = Device.AllCharacteristics
                        .Where(c => serviceUuid.SequenceEqual(c.ServiceUuid))
                        .ToArray();
                    _recorder.Record(service, recognizedCharacteristics, System.BitConverter.ToString(_deviceIdAsBytes));
                    // Only the recognized characteristics are requested, so unknown
                    // characteristics in the service are not discovered.
                    _peripheral.DiscoverCharacteristics(recognizedCharacteristics.Select(c => CBUUID.FromBytes(c.Uuid.Reverse().ToArray())).ToArray(), service);
                }
            }
            catch (Exception ex)
            {
                LogWithPrefix($"PeripheralReportedDiscoveredServices saw exception: {ex}");
                OnFailure();
            }
        }

        void PeripheralReportedDiscoveredCharacteristic(object sender, CBServiceEventArgs e)
        {
            // Picks only characteristics still awaiting discovery whose reversed UUID appears in
            // this service and whose service UUID equals this service's UUID, so a characteristic
            // UUID shared by two services is claimed only under its own service.
            var rememberedChacteristics =
                _unconnectedCharacteristics.Where(
                    c => e.Service.Characteristics.Any(
                        cbc => c.Uuid.Reverse().SequenceEqual(
                                cbc.UUID.Data.ToArray()
                            )
                        )
                    )
                    .Where(c => c.ServiceUuid.SequenceEqual(e.Service.UUID.Data.ToArray()))
                    .ToArray();

            foreach (var characteristic in rememberedChacteristics)
            {
                var cbc = e.Service.Characteristics.First(candidate =>
                    candidate.UUID.Data.SequenceEqual(characteristic.Uuid.Reverse().ToArray())
                );

                if (cbc == null)
                {
                    OnCharacteristicConnectFailed(characteristic);
                    continue;
                }

                _recorder.Record(e.Service, new[] { cbc }, System.BitConverter.ToString(_deviceIdAsBytes), e.Error);
                // Removed before its connector is created, so a repeated discovery event for the
                // same service does not build a second connector for it.
                _unconnectedCharacteristics.Remove(characteristic);
                // The connector calls back the first delegate on success and the second on
                // failure; the failure delegate captures the characteristic so the log can name
                // it.
                _characteristicConnectors.Add(
                    new CharacteristicConnector(
                        _bluetoothScheduler,
                        _peripheral,
                        characteristic,
                        cbc,
                        () => { OnCharacteristicConnected(); },
                        () => { OnCharacteristicConnectFailed(characteristic); },
                        _recorder
                    )
                );
            }
        }

        void OnCharacteristicConnected()
        {
            // Example: with required A and B and optional C, once A and B are discovered and both
            // connectors are connected, only C remains and it is optional, so C is marked
            // unavailable and the device is reported connected.
            if (_unconnectedCharacteristics.All(c => c.IsOptional) && _characteristicConnectors.All(cc => cc.IsConnected))
            {
                _unconnectedCharacteristics.Where(c => c.IsOptional).ForEach(c => c.SetUnavailable());
                _discoveryTimeout.Cancel();
                Device.OnDeviceConnected();
            }
        }

        void OnCharacteristicConnectFailed(ICharacteristic characteristic)
        {
            // A failure on an optional characteristic is only logged; the connection attempt goes
            // on.
            if (characteristic.IsOptional)
            {
                LogWithPrefix("failed to connect to optional characteristic " + characteristic.GetType().Name);
            }
            else
            {
                LogWithPrefix("failed to connect to required characteristic " + characteristic.GetType().Name);
                OnFailure();
            }
        }

        private void OnFailure()
        {
            // Cleanup runs before Disconnect, so the timers and peripheral events are already
            // detached when the device disconnects.
            Cleanup();
            Device.Disconnect();
        }

        public void Cleanup()
        {
            // Both timers are disposed first so that neither a timeout nor an RSSI poll can fire
            // while the rest of the state is being torn down.
            _discoveryTimeout.Dispose();
            _rssiTimer.Dispose();
            _peripheral.DiscoveredService -= PeripheralReportedDiscoveredServices;
            _peripheral.DiscoveredCharacteristic -= PeripheralReportedDiscoveredCharacteristic;
            _peripheral.RssiUpdated -= RssiUpdated;
            _peripheral.RssiRead -= RssiRead;
            _unconnectedCharacteristics.Clear();
            _characteristicConnectors.ForEach(cc => cc.Dispose());
            _characteristicConnectors.Clear();
            _lifetimeManager.Purge();
        }

        /// <summary>
        /// Each log line is prefixed with the device id and tagged with this class's type name.
        /// </summary>
        private void LogWithPrefix(string message) => TrackingLastFileLogger.Log("Device " + Device.Id + " " + message, GetType().Name);
    }
}
