/*
 * Keeps the list of currently discovered devices and publishes every change as one event stream.
 * When a device is discovered, older instances with the same id are dropped first. Ids already
 * marked lower priority are then skipped, as is any instance already in the list. For ANT devices,
 * the new device is compared with other devices that share its FriendlyId. If it loses, its id is
 * remembered as lower priority. If it wins, those other devices are disconnected, marked lower
 * priority and reported lost. Nothing in this class removes ids from the lower-priority list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Extensions;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client
{
    public class DeviceDiscoveryTracking : IDeviceDiscoveryTracking
    {
        #region Private Vars
        /// <summary>
        /// Guards both lists. Monitor locks are re-entrant, so DoDeviceDiscovered and
        /// HideLowerPrecedenceDevices can call DoDeviceLost while they already hold it.
        /// </summary>
        private readonly object _syncRoot = new object();

        private readonly ISubject<DiscoveredDevicesChangedEvent> _deviceChanged = new Subject<DiscoveredDevicesChangedEvent>();
        private readonly IList<IDevice> _discoveredDevices = new List<IDevice>();
        /// <summary>
        /// Ids that lost a priority comparison; any later discovery of such an id is ignored
        /// without comparing again.
        /// </summary>
        private readonly IList<string> _deprioritizedDeviceIds = new List<string>();
        #endregion

        #region Events

        public virtual void DoDeviceDiscovered(IDevice device)
        {
            lock (_syncRoot)
            {
                // Iterate over a copy so that the source list can be modified while older
                // instances with the same id are removed.
                foreach (var oldDevice in _discoveredDevices.Where((ad) => ad != device && ((ad.Id == device.Id))).ToArray())
                {
                    DoDeviceLost(oldDevice, "device has same id as newer " + device.Id);
                }

                // This check comes after the same-id removal, so a stale copy of a lower-priority
                // device is still evicted before the new one is ignored.
                if (_deprioritizedDeviceIds.Contains(device.Id))
                {
                    return;
                }

                // Uses Equals through Contains, so an instance already tracked raises no second
                // event.
                if (_discoveredDevices.Contains(device))
                {
                    return;
                }

                // Only ANT devices go through priority comparison; other networks are added
                // directly.
                if (device.Network == NetworkType.Ant)
                {
                    // If any rival with the same FriendlyId outranks this device, it is ignored
                    // now and rejected early on every rediscovery.
                    if (!DeviceIsHigherPriorityThanTheRestOf(device, DevicesPrioritizedAgainst(_discoveredDevices, device)))
                    {
                        _deprioritizedDeviceIds.Add(device.Id);

                        TrackingLastFileLogger.Log($"Ignoring discovery of lower priority device {DeviceIdWithPrioritizationSummary(device)}.", GetType().Name);

                        return;
                    }

                    // The rivals are removed before this device is added, so subscribers see their
                    // loss events before its discovery event.
                    HideLowerPrecedenceDevices(device);
                }

                TrackingLastFileLogger.Log($"Discovering device {DeviceIdWithPrioritizationSummary(device)}.", GetType().Name);

                _discoveredDevices.Add(device);
                // Subject.OnNext runs subscribers synchronously, here while the lock is still
                // held.
                _deviceChanged.OnNext(DiscoveredDevicesChangedEvent.ForDeviceDiscovered(device));
            }
        }

        public virtual void DoDeviceLost(IDevice device, string reason = null)
        {
            lock (_syncRoot)
            {
                // Untracked devices are ignored, so losing a device twice raises only one event.
                if (!_discoveredDevices.Contains(device))
                {
                    return;
                }

                TrackingLastFileLogger.Log($"Losing device {DeviceIdWithPrioritizationSummary(device)} because {reason}. ", GetType().Name);
                device.NotifyRssiDataReceived(null);
                _discoveredDevices.Remove(device);
                _deviceChanged.OnNext(DiscoveredDevicesChangedEvent.ForDeviceLost(device));
            }
        }

        #endregion

        #region IDeviceConnectionTracking
        public IEnumerable<IDevice> DiscoveredDevices
        {
            get
            {
                lock (_syncRoot)
                {
                    // Returns a copy so callers can enumerate it without holding the lock while
                    // the list changes.
                    return _discoveredDevices.ToArray();
                }
            }
        }

        /// <summary>
        /// All three streams share one subject; the two filtered streams pick whichever side of
        /// each event is non-null.
        /// </summary>
        public IObservable<DiscoveredDevicesChangedEvent> DeviceDiscoveredOrLost => _deviceChanged;
        public IObservable<IDevice> DeviceDiscovered => _deviceChanged.Where(e => e.DiscoveredDevice != null).Select(t => t.DiscoveredDevice);
        public IObservable<IDevice> DeviceLost => _deviceChanged.Where(e => e.LostDevice != null).Select(e => e.LostDevice);

        public bool IsDeviceDiscovered(IDevice device)
        {
            lock (_syncRoot)
            {
                // On interface types == compares references, whereas the Contains checks above use
                // Equals.
                return _discoveredDevices.Any(x => x == device);
            }
        }

        public void HideLowerPrecedenceDevices(IDevice device)
        {
            lock (_syncRoot)
            {
                if (!DeviceIsHigherPriorityThanTheRestOf(device, DevicesPrioritizedAgainst(_discoveredDevices, device)))
                {
                    return;
                }

                // Iterates over a copy because DoDeviceLost removes each rival from
                // _discoveredDevices during the loop.
                foreach (var lowerPrecedenceDevice in DevicesPrioritizedAgainst(_discoveredDevices.ToArray(), device))
                {
                    _deprioritizedDeviceIds.Add(lowerPrecedenceDevice.Id);
                    lowerPrecedenceDevice.Disconnect();
                    DoDeviceLost(lowerPrecedenceDevice, $"priority is lower than {DeviceIdWithPrioritizationSummary(device)}");
                }
            }
        }

        private bool DeviceIsHigherPriorityThanTheRestOf(IDevice device, IEnumerable<IDevice> devices)
        {
            // All is true on an empty set, so a device with no rivals wins. Otherwise it must beat
            // each rival both on sensor-type precedence and on the trainer rule.
            return devices.All(d => device.DeviceInformation.SensorType.HasHigherPrecendence(d.DeviceInformation.SensorType) && HasPrecedenceOverOtherTrainers(device, d));
        }

        private IEnumerable<IDevice> DevicesPrioritizedAgainst(IEnumerable<IDevice> otherDevices, IDevice device)
        {
            lock (_syncRoot)
            {
                // Rivals share the FriendlyId, have a different Id and are not of sensor type
                // BluetoothSmart.
                var possibleHiddenDevices = otherDevices.Where(d => d.FriendlyId == device.FriendlyId
                    && d.Id != device.Id
                    && d.DeviceInformation.SensorType != SensorType.BluetoothSmart);
                // A power device without speed is not compared with speed sensors, and a speed
                // sensor is not compared with such power devices, so both can stay discovered.
                if (IsPowerNoSpeed(device, out var actuallyWasPowerDeviceSpeed))
                {
                    return possibleHiddenDevices.Where(d => !IsSpeed(d)).ToArray();
                }

                if (IsSpeed(device))
                {
                    return possibleHiddenDevices.Where(d => !IsPowerNoSpeed(d)).ToArray();
                }

                return possibleHiddenDevices.ToArray();
            }
        }

        private static string DeviceIdWithPrioritizationSummary(IDevice d)
        {
            // Non-ANT devices never go through prioritization, so only their id is logged.
            if (d.Network != NetworkType.Ant)
            {
                return d.Id;
            }

            return
                $"{d.Id} (FriendlyId: {d.FriendlyId}, DI name:{d?.DeviceInformation?.Name}, Sensor: {d.DeviceInformation.SensorType}, IS:{IsSpeed(d)}, IPNS: {IsPowerNoSpeed(d)}, LLG: {LooksLikeGenericFECTrainer(d)})";
        }

        #endregion

        #region Static Methods

        private static bool IsPowerNoSpeed(IDevice device)
        {
            return IsPowerNoSpeed(device, out var _);
        }

        private static bool IsPowerNoSpeed(IDevice device, out bool actuallyWasPowerDeviceWithSpeed)
        {
            // Only devices implementing this interface count. For example, HasSpeed false returns
            // true, while HasSpeed true returns false and sets the out flag.
            if (device is IPowerDeviceTrackingIfSpeedIsActuallyAvailable powerDevice)
            {
                actuallyWasPowerDeviceWithSpeed = powerDevice.HasSpeed;
                return !powerDevice.HasSpeed;
            }

            actuallyWasPowerDeviceWithSpeed = false;
            return false;
        }
        
        private static bool IsSpeed(IDevice device)
        {
            // Speed sensors on either network match.
            return device.DeviceInformation.SensorType == SensorType.SpeedBluetoothSmart
                   || device.DeviceInformation.SensorType == SensorType.SpeedAnt;
        }

        private static bool LooksLikeGenericFECTrainer(IDevice device)
        {
            // Null-safe at every step; a missing device, information or name yields false.
            return device?.DeviceInformation?.Name?.Contains("ANT+ Trainer") == true;
        }

        /// <summary>
        /// The trainer rule only decides between two GenericIndoorTrainer devices. In that case lhs
        /// wins if its name contains "ANT+ Trainer". For example, a named ANT+ Trainer beats an
        /// unnamed generic trainer, but not the reverse.
        /// </summary>
        private static bool HasPrecedenceOverOtherTrainers(IDevice lhs, IDevice rhs)
        {
            if (lhs.DeviceInformation.SensorType != SensorType.GenericIndoorTrainer)
            {
                return true;
            }

            if (rhs.DeviceInformation.SensorType != SensorType.GenericIndoorTrainer)
            {
                return true;
            }

            // When both names match, each device beats the other, so whichever is discovered first
            // wins; this case is logged.
            if (LooksLikeGenericFECTrainer(lhs) && LooksLikeGenericFECTrainer(rhs))
            {
                TrackingLastFileLogger.Log(
                    $"Interesting!  Please send this logfile to Morgan.  There are two devices that are prioritized over each other, depending on the order they are discoveryed ({DeviceIdWithPrioritizationSummary(lhs)}, {DeviceIdWithPrioritizationSummary(rhs)})",
                    nameof(DeviceDiscoveryTracking));
            }

            return LooksLikeGenericFECTrainer(lhs);
        }
        #endregion
    }
}
