/*
 * Wraps a lower-level discovery source and republishes a filtered list of discovered and lost
 * devices, in which an ANT device and its matching Bluetooth device appear as one entry. Incoming
 * events, block and unblock requests, and the outcome callbacks of pending swaps are all handled
 * on a shared event-loop scheduler. When a Bluetooth match arrives for an ANT device that is
 * already shown and connected, the Bluetooth device is connected while still hidden, and a single
 * transition event is emitted only once that connection settles. BlockTransitions defers such
 * swaps while any block handle is open, and the deferred devices are replayed when the last handle
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ElneTia.Devices.Client.DualbandDetection;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Extensions;
using ElneTia.Shared.Services.TrackedActions;
using IAntDeviceDiscovery = ElneTia.Devices.Client.Interfaces.IDeviceDiscoveryTracking;

namespace ElneTia.Devices.Client
{
    /// <summary>
    /// Handles user facing device discoveries (e.g. filters underlying protocol discoveries) and
    /// supports reporting of device state transitions that the user perceives as a single device
    /// transitioning into another. e.g. Tacx Neo 2T which uses ANT as its primary protocol when
    /// streaming power, but can be connected directly with a higher fidelity BLE connection.
    /// </summary>
    public class UserFacingDeviceDiscovery : IUserFacingDeviceDiscovery
    {
        /// <summary>
        /// Events are raised from handlers running on the event-loop scheduler, so subscribers are
        /// called there.
        /// </summary>
        public IObservable<DiscoveredDevicesChangedEvent> DeviceDiscoveredOrLostOrTransitioned => _outgoingEvents;

        /// <summary>
        /// Projects the combined stream down to events that carry a discovered device; events
        /// without one are dropped.
        /// </summary>
        public IObservable<IDevice> DeviceDiscovered => _outgoingEvents
            .Select(e => e.DiscoveredDevice)
            .Where(d => d != null);

        public IObservable<IDevice> DeviceLost => _outgoingEvents
            .Select(e => e.LostDevice)
            .Where(d => d != null);

        /// <summary>
        /// This lock guards only _discoveredDevices, because public readers may call from other
        /// threads. The other collections are unsynchronized and are touched only from scheduler
        /// callbacks.
        /// </summary>
        private readonly object _discoveredDevicesReadLock = new object();
        private readonly List<IDevice> _discoveredDevices = new List<IDevice>();
        /// <summary>
        /// ANT devices already folded into a Bluetooth device. Later discoveries or losses of these
        /// devices are ignored.
        /// </summary>
        private readonly List<IDevice> _matchedAntDevices = new List<IDevice>();
        /// <summary>
        /// Pending swaps, each paired with the subscription that waits for the outcome. Disposing
        /// that subscription cancels the wait.
        /// </summary>
        private readonly List<Tuple<DualbandMatchedResult, IDisposable>> _transitionsAwaitingConnection = new List<Tuple<DualbandMatchedResult, IDisposable>>();
        private readonly Subject<DiscoveredDevicesChangedEvent> _outgoingEvents = new Subject<DiscoveredDevicesChangedEvent>();
        /// <summary>
        /// Bluetooth devices held back while transitions were blocked. They are replayed when the
        /// last block is released, or dropped if they are reported lost first.
        /// </summary>
        private readonly List<IDevice> _blockedDevices = new List<IDevice>();
        /// <summary>
        /// Devices first seen while in the Disconnecting state, keyed to the subscription that
        /// waits for them to leave that state.
        /// </summary>
        private readonly Dictionary<IDevice, IDisposable> _disconnectingDevices = new Dictionary<IDevice, IDisposable>();

        protected readonly IScheduler _eventPool;

        private readonly IAntDeviceDiscovery _deviceDiscoveryTracking;
        private readonly IDualbandDetector _dualbandDetector;
        private readonly ElneTia.Interfaces.IActionTracker _actionTracker;
        /// <summary>
        /// Number of open BlockTransitions handles. Any value above zero defers new swaps.
        /// </summary>
        private int _blockCount;

        public UserFacingDeviceDiscovery(
            IDeviceScheduler deviceScheduler,
            IAntDeviceDiscovery deviceDiscoveryTracking,
            IDualbandDetector dualbandDetector,
            ElneTia.Interfaces.IActionTracker actionTracker)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _dualbandDetector = dualbandDetector;
            _actionTracker = actionTracker;

            _eventPool = deviceScheduler.GetSharedEventLooperScheduler();
            // Lost is handled before discovered, so an event carrying both removes the old device
            // before the new one is evaluated.
            _deviceDiscoveryTracking.DeviceDiscoveredOrLost
                .ObserveOn(_eventPool)
                .Subscribe(e =>
                {
                    if (e.LostDevice != null)
                        HandleIncomingDeviceLost(e.LostDevice, _deviceDiscoveryTracking.GetType().Name);

                    if (e.DiscoveredDevice != null)
                        HandleDeviceDiscovered(e.DiscoveredDevice, _deviceDiscoveryTracking.GetType().Name);
                });
        }

        /// <summary>
        /// The discovered "user facing" devices presuming that a dualband device is a single logically discovered device.
        /// </summary>
        public IEnumerable<IDevice> DiscoveredDevices
        {
            get
            {
                // Returns a snapshot array so callers can enumerate it while the scheduler changes
                // the list.
                lock (_discoveredDevicesReadLock)
                    return _discoveredDevices.ToArray();
            }
        }

        public bool IsDeviceDiscovered(IDevice device)
        {
            lock (_discoveredDevicesReadLock)
                return _discoveredDevices.Contains(device);
        }

        /// <summary>
        /// Blocking starts when the scheduled callback runs, not when this method returns. At that
        /// point every pending swap is cancelled, and its Bluetooth device is disconnected and
        /// parked. Example: with two handles open the count is 2. Disposing one brings it to 1 and
        /// nothing is reported. Disposing the second brings it to 0, and the parked devices are
        /// replayed.
        /// </summary>
        public IDisposable BlockTransitions()
        {
            _eventPool.Schedule(string.Empty, TimeSpan.Zero, (_, _) =>
            {
                _blockCount++;

                foreach (var transition in _transitionsAwaitingConnection.ToArray())
                {
                    var bluetoothDevice = transition.Item1.BluetoothDevice;
                    TrackingLastFileLogger.Log($"BlockTransitions is cancelling connection attempt for {bluetoothDevice.Id} and tracking it as blocked.", GetType().Name);
                    StopAwaitingConnection(transition);
                    bluetoothDevice.Disconnect();
                    _blockedDevices.Add(bluetoothDevice);
                }
            });

            // Prevents a handle that is disposed twice from decrementing the count twice. The flag
            // is read and set inside the scheduled callback, so these checks run one after another
            // on the scheduler.
            var hasDisposed = false;

            return Disposable.Create(() =>
            {
                _eventPool.Schedule(string.Empty, TimeSpan.Zero, (_, _) =>
                {
                    if (hasDisposed)
                        return;

                    hasDisposed = true;

                    if (--_blockCount > 0)
                        return;

                    // The list is copied and cleared before replaying, because
                    // HandleDeviceDiscovered rejects any device still in _blockedDevices.
                    var toReport = _blockedDevices.ToArray();
                    _blockedDevices.Clear();

                    foreach (var device in toReport)
                        HandleDeviceDiscovered(device, $"{nameof(BlockTransitions)}.Dispose");
                });
            });
        }

        private void HandleIncomingDeviceLost(IDevice lostDevice, string source)
        {
            // A device still waiting to finish disconnecting was never reported, so only the wait
            // is cancelled.
            if (TryStopWaitingForDisconnect(lostDevice))
                return;

            if (_blockedDevices.Contains(lostDevice))
            {
                TrackingLastFileLogger.Log($"No longer tracking {lostDevice.Id} as blocked since {source} reported it lost.", GetType().Name);
                _blockedDevices.Remove(lostDevice);
                return;
            }

            // Matched ANT devices are not in the shown list, so their loss raises no event.
            if (_matchedAntDevices.Contains(lostDevice))
                return;

            // If the Bluetooth half of a pending swap is lost, the ANT device stays shown. The
            // wait is cancelled and the Bluetooth connection attempt is dropped.
            var transition = _transitionsAwaitingConnection.FirstOrDefault(t => t.Item1.BluetoothDevice == lostDevice);
            if (transition != null)
            {
                StopAwaitingConnection(transition);
                lostDevice.Disconnect();
                TrackingLastFileLogger.Log($"Bluetooth device {lostDevice.Id} attempt to connect to replace {transition.Item1.AntDevice.Id} was aborted since the bluetooth device was reported lost by {source}.", GetType().Name);
                return;
            }

            // If the lost device is the ANT half of a pending swap, its entry is removed first.
            // The Bluetooth device is then shown as a plain discovery rather than as a transition.
            PutDeviceLost(lostDevice, $"{source} indicated the device was lost.");

            var awaitingTransitionMatch = _transitionsAwaitingConnection.FirstOrDefault(t => t.Item1.AntDevice == lostDevice);
            if (awaitingTransitionMatch != null)
            {
                var bluetoothDevice = awaitingTransitionMatch.Item1.BluetoothDevice;
                StopAwaitingConnection(awaitingTransitionMatch);
                PutDeviceDiscovered(bluetoothDevice, $"the ant device {lostDevice.Id} being replaced was reported lost by {source} while this bluetooth device {bluetoothDevice.Id} was connecting");
            }
        }

        /// <summary>
        /// Redundant reports are rejected first. The device is then compared with each shown device
        /// through the dualband detector, and the first non-null match is used.
        /// </summary>
        private void HandleDeviceDiscovered(IDevice device, string source)
        {
            if (_disconnectingDevices.ContainsKey(device))
            {
                TrackingLastFileLogger.Log($"{source} inconsistency error: Received redundant device discovery for a device already in _disconnectingDevices.", GetType().Name, indexWithLogEntries: true);
                return;
            }

            if (_discoveredDevices.Contains(device))
            {
                TrackingLastFileLogger.Log($"{source} inconsistency error: Received redundant device discovery for device already reported as discovered {device.Id}.", GetType().Name, indexWithLogEntries: true);
                return;
            }

            if (_transitionsAwaitingConnection.Any(t => t.Item1.BluetoothDevice == device))
            {
                TrackingLastFileLogger.Log($"{source} inconsistency error: Received redundant device discovery for transitioning device {device.Id}.", GetType().Name, indexWithLogEntries: true);
                return;
            }

            if (_blockedDevices.Contains(device))
            {
                TrackingLastFileLogger.Log($"{source} inconsistency error: Received redundant device discovery for a blocked device {device.Id}.", GetType().Name, indexWithLogEntries: true);
                return;
            }

            if (_matchedAntDevices.Contains(device))
            {
                TrackingLastFileLogger.Log($"Ignoring discovery of ANT device {device.Id} because it was previously matched with a BLE device for dualband support.", GetType().Name);
                return;
            }

            // A device that is still disconnecting is evaluated again from the start once it
            // leaves that state.
            if (device.State == DeviceState.Disconnecting)
            {
                WaitForDisconnectThenHandleDiscovery(device);
                return;
            }

            var match = _discoveredDevices
                .Select(existing => _dualbandDetector.GetDeviceMatch(device, existing))
                .FirstOrDefault(match => match != null);

            if (match != null)
            {
                HandleIncomingDiscoveryOfDualbandMatchedDevice(device, match, source);
                return;
            }

            PutDeviceDiscovered(device, $"{source} indicated device was discovered");
        }

        /// <summary>
        /// An ANT device arriving after its Bluetooth partner is hidden, and the Bluetooth device
        /// is marked dual-band without any event. Otherwise the incoming device is the Bluetooth
        /// half.
        /// </summary>
        private void HandleIncomingDiscoveryOfDualbandMatchedDevice(IDevice device, DualbandMatchedResult match, string source)
        {
            if (device == match.AntDevice)
            {
                TrackingLastFileLogger.Log($"Ignoring discovery of ANT device {device.Id} reported by {source} and marking bluetooth device {match.BluetoothDevice.Id} as dual-band.", GetType().Name);
                match.BluetoothDevice.ShowAsDualband();
                _matchedAntDevices.Add(match.AntDevice);
                _actionTracker.Track(new AntToBluetoothFlow());
                return;
            }

            // The parked device goes through HandleDeviceDiscovered again on release, so it is
            // matched again at that point.
            if (_blockCount > 0)
            {
                TrackingLastFileLogger.Log($"Transition to BLE device {device.Id} was blocked.", GetType().Name);
                _blockedDevices.Add(match.BluetoothDevice);
                return;
            }

            // An ANT device that is not connected is swapped at once. A connected one stays
            // shown until the Bluetooth link proves itself.
            if (match.AntDevice.State != DeviceState.Connected)
            {
                PutDeviceTransition(match, $"bluetooth device discovery reported by {source} is replacing an unconnected ANT device");
                return;
            }

            // The connection starts before the state streams are subscribed. StartWith supplies
            // the current state, so a state reached before subscription is not missed.
            TrackingLastFileLogger.Log($"Connecting hidden bluetooth device {match.BluetoothDevice.Id} reported by {source} so it can replace {match.AntDevice.Id}.", GetType().Name);
            match.BluetoothDevice.Connect();

            // Connected completes the swap. Disconnected or Interrupted shows the Bluetooth device
            // as a separate entry next to the ANT device.
            var connected = match.BluetoothDevice.DeviceStateChanged
                .Select(d => d.State)
                .StartWith(match.BluetoothDevice.State)
                .Where(s => s == DeviceState.Connected || s == DeviceState.Disconnected || s == DeviceState.Interrupted)
                .FirstAsync()
                .Select(d => (Action)(() =>
                {
                    if (d == DeviceState.Connected)
                    {
                        PutDeviceTransition(match, $"bluetooth device has connected to replace connected ANT device {match.AntDevice.Id}");
                        return;
                    }

                    PutDeviceDiscovered(match.BluetoothDevice, $"bluetooth device failed to connected (state:{d}) to replace connected ANT device {match.AntDevice.Id}");
                }));

            // If the ANT device reaches Disconnecting or Disconnected first, the Bluetooth device
            // is disconnected and evaluated again once it has finished disconnecting. If the ANT
            // device reaches Interrupted, the swap happens at once.
            var antDisconnected = match.AntDevice.DeviceStateChanged
                .Select(d => d.State)
                .StartWith(match.AntDevice.State)
                .Where(s => s == DeviceState.Interrupted || s == DeviceState.Disconnecting || s == DeviceState.Disconnected)
                .FirstAsync()
                .Select(s => (Action)(() =>
                {
                    if (s != DeviceState.Interrupted)
                    {
                        match.BluetoothDevice.Disconnect();
                        WaitForDisconnectThenHandleDiscovery(match.BluetoothDevice);
                        return;
                    }

                    PutDeviceTransition(match, $"bluetooth device was connecting to replace ANT device while the ANT device went into state {s}");
                }));

            // Whichever stream settles first wins, through Merge and FirstAsync. The action runs
            // on the scheduler only if the entry still exists, so a swap already cancelled by a
            // block or a loss does nothing.
            _transitionsAwaitingConnection.Add(new Tuple<DualbandMatchedResult, IDisposable>(match, connected.Merge(antDisconnected).FirstAsync().ObserveOn(_eventPool).Subscribe(action =>
            {
                var entryPairs = _transitionsAwaitingConnection.Where(t => match == t.Item1).ToArray();
                if (!entryPairs.Any())
                    return;

                entryPairs.ForEach(StopAwaitingConnection);
                action();
            })));
        }

        private void StopAwaitingConnection(Tuple<DualbandMatchedResult, IDisposable> tuple)
        {
            _transitionsAwaitingConnection.Remove(tuple);
            tuple.Item2.Dispose();
        }

        /// <summary>
        /// Replaces the ANT entry with the Bluetooth device, marks the ANT device as matched so
        /// that its later events are ignored, and emits one transition event. Each consistency
        /// error is logged, but the swap still proceeds.
        /// </summary>
        private void PutDeviceTransition(DualbandMatchedResult match, string reason)
        {
            if (!_discoveredDevices.Contains(match.AntDevice))
            {
                TrackingLastFileLogger.Log($"PutDeviceTransition consistency error: ant device {match.AntDevice.Id} not currently reported as discovered.", GetType().Name, indexWithLogEntries: true);
            }
            else
            {
                lock (_discoveredDevicesReadLock)
                    _discoveredDevices.Remove(match.AntDevice);
            }

            if (_discoveredDevices.Contains(match.BluetoothDevice))
            {
                TrackingLastFileLogger.Log($"PutDeviceTransition consistency error: bluetooth device {match.BluetoothDevice.Id} already reported as discovered.", GetType().Name, indexWithLogEntries: true);
            }
            else
            {
                lock (_discoveredDevicesReadLock)
                    _discoveredDevices.Add(match.BluetoothDevice);
            }

            TrackingLastFileLogger.Log($"Reporting device {match.AntDevice.Id} as transitioning into {match.BluetoothDevice.Id} because {reason}.", GetType().Name);
            _actionTracker.Track(new AntToBluetoothFlow());

            match.BluetoothDevice.ShowAsDualband();
            _matchedAntDevices.Add(match.AntDevice);
            _outgoingEvents.OnNext(DiscoveredDevicesChangedEvent.ForDeviceTransition(match.BluetoothDevice, match.AntDevice));
            match.AntDevice.Disconnect();
        }

        /// <summary>
        /// Adds the device and emits an event only if it is not already shown. Otherwise it only
        /// logs, so a device is never announced twice.
        /// </summary>
        private void PutDeviceDiscovered(IDevice device, string reason)
        {
            if (!_discoveredDevices.Contains(device))
            {
                TrackingLastFileLogger.Log($"Reporting device {device.Id} as discovered because {reason}.", GetType().Name);
                lock (_discoveredDevicesReadLock)
                    _discoveredDevices.Add(device);

                _outgoingEvents.OnNext(DiscoveredDevicesChangedEvent.ForDeviceDiscovered(device));
            }
            else
            {
                TrackingLastFileLogger.Log($"PutDeviceDiscovered consistency error: device {device.Id} already reported as discovered when called for {reason}.", GetType().Name, indexWithLogEntries: true);
            }
        }

        /// <summary>
        /// Removes the device and emits an event only if it is currently shown. Otherwise it only
        /// logs.
        /// </summary>
        private void PutDeviceLost(IDevice device, string reason)
        {
            if (_discoveredDevices.Contains(device))
            {
                TrackingLastFileLogger.Log($"Reporting device {device.Id} as lost because {reason}.", GetType().Name);
                lock (_discoveredDevicesReadLock)
                    _discoveredDevices.Remove(device);

                _outgoingEvents.OnNext(DiscoveredDevicesChangedEvent.ForDeviceLost(device));
            }
            else
            {
                TrackingLastFileLogger.Log($"PutDeviceLost consistency error: device {device.Id} not reported as discovered when called for {reason}.", GetType().Name, indexWithLogEntries: true);
            }
        }

        private void WaitForDisconnectThenHandleDiscovery(IDevice device)
        {
            TrackingLastFileLogger.Log($"Discovery of {device.Id} delayed while its disconnecting.", GetType().Name);

            // StartWith(device) makes the wait finish at once if the device has already left
            // Disconnecting. The indexer replaces any earlier entry for the same device.
            _disconnectingDevices[device] = device.DeviceStateChanged
                .StartWith(device)
                .FirstAsync(d => d.State != DeviceState.Disconnecting)
                .ObserveOn(_eventPool)
                .Subscribe(_ =>
                {
                    // The wait unregisters itself before the device is evaluated again, because
                    // HandleDeviceDiscovered rejects devices that are still in
                    // _disconnectingDevices.
                    if (!TryStopWaitingForDisconnect(device))
                        TrackingLastFileLogger.Log($"Inconsistency error - {nameof(WaitForDisconnectThenHandleDiscovery)} handler ran without finding its own registration to clean up.", GetType().Name, indexWithLogEntries: true);

                    HandleDeviceDiscovered(device, nameof(WaitForDisconnectThenHandleDiscovery));
                });
        }

        /// <summary>
        /// Returns true when a pending disconnect wait existed and was cancelled and removed, and
        /// false otherwise.
        /// </summary>
        private bool TryStopWaitingForDisconnect(IDevice lostDevice)
        {
            if (_disconnectingDevices.ContainsKey(lostDevice))
            {
                _disconnectingDevices[lostDevice].Dispose();
                _disconnectingDevices.Remove(lostDevice);
                return true;
            }

            return false;
        }
    }
}
