/*
 * Tracks every ANT device seen on the radio, routes each incoming response to the first protocol
 * handler that accepts it, and reports discovery, loss and recovery through the discovery tracker.
 * Every device lives as a bundle in _allDevices. A bundle also enters _lostDevices when its last
 * message is older than the device's InterruptTimeout, which a half-second timer checks, and
 * leaves it again when DeviceUpdated sees new traffic. Handle passes this instance to the chosen
 * handler, and GetOrCreateDeviceForChannel and DeviceUpdated are the public entry points back in.
 * All reads and writes of the two lists, including those from the timer and from device state
 * subscriptions, happen under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;

using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public class MasterAntHandler
    {
        /// <summary>
        /// Taken by every method that touches either list, including the timer callback and the
        /// state-change subscriptions set up in GetOrCreateDeviceForChannel.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Holds one bundle per channel, matched on DeviceTypeId and DeviceNumber. Bundles are
        /// added in GetOrCreateDeviceForChannel and removed only when Shutdown clears the list.
        /// </summary>
        private readonly IList<AntDeviceBundle> _allDevices = new List<AntDeviceBundle>();
        /// <summary>
        /// Holds a subset of _allDevices using the same bundle objects; AntDeviceBundle does not
        /// override Equals, so Contains and Remove compare by reference.
        /// </summary>
        private readonly IList<AntDeviceBundle> _lostDevices = new List<AntDeviceBundle>();

        private readonly IDeviceDiscoveryTracking _deviceDiscoveryTracking;
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IAntChannelTracker _antChannelTracker;
        private readonly AntConnectionQualityReporter _antConnectionQualityReporter;
        private readonly Func<AbstractAntNonAndroidDevice.SharedCreationParameters> _creationParamsFactory;
        private readonly IList<IAntHandler> _handlers;
        private readonly IAntPendingDevicesTracker _pendingDevicesTracker;
        private readonly ISystemInfoProvider _info;

        public MasterAntHandler(IDeviceDiscoveryTracking deviceDiscoveryTracking,
            IANTHardwareConnector antHardwareConnector,
            IDeviceScheduler deviceScheduler,
            IAntChannelTracker antChannelTracker,
            IAntPendingDevicesTracker pendingDevicesTracker,
            ISystemInfoProvider info,
            AntConnectionQualityReporter antConnectionQualityReporter,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters> creationParamsFactory)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
            _deviceScheduler = deviceScheduler;
            _antChannelTracker = antChannelTracker;
            _antConnectionQualityReporter = antConnectionQualityReporter;
            _creationParamsFactory = creationParamsFactory;
            _pendingDevicesTracker = pendingDevicesTracker;
            _info = info;

            // Handle takes the first handler whose CanHandle accepts a response, so
            // FailedToReceiveHandler, placed first, sees every response before any
            // hardware-supplied handler.
            _handlers = new IAntHandler[]
            {
                //this one isn't selectable by device so it has to be manually created and injected
                new FailedToReceiveHandler(_antChannelTracker, _antConnectionQualityReporter)
            }

            .Concat(antHardwareConnector.GetSupportedAntHandlers().ToArray())
            .ToArray();

            //set a timer to check for disconnects, which will alert the "disconnect" event once the timeout
            //window for the device has been exceeded and no data has been received
            System.Reactive.Concurrency.IScheduler timerScheduler = deviceScheduler.GetEventLoopScheduler();
            // This half second is passed as both timer intervals, so a device whose timeout runs
            // out between two checks is marked lost on the next check.
            var timeSpanForCheckingLostDevices = TimeSpan.FromSeconds(0.5);
            var timer = new Timer(
                                                        timerScheduler,
                                                        (object o) =>
                                                        {
                                                            CheckForLostDevices();
                                                        },
                                                        timeSpanForCheckingLostDevices,
                                                        timeSpanForCheckingLostDevices
                                                        );

            // Checks start at construction, before any device exists; with empty lists a tick does
            // nothing.
            timer.Start(null);
        }

        private void CheckForLostDevices()
        {
            lock (_syncRoot)
            {
                // The first test keeps AddSeconds with a negative timeout from going below
                // DateTimeOffset.MinValue, which would throw ArgumentOutOfRangeException. Example:
                // InterruptTimeout 5, LastMessage 10:00:00, Now 10:00:06; the cutoff is 10:00:01,
                // so the bundle counts as lost. The query is evaluated lazily during the loop, but
                // the loop changes only _lostDevices, so _allDevices is not modified while it is
                // being enumerated.
                var bundles = _allDevices.Where(d => _deviceScheduler.Now > DateTimeOffset.MinValue.AddSeconds(d.DeviceInterface.InterruptTimeout) &&
                                                     d.LastMessage < _deviceScheduler.Now.AddSeconds(-d.DeviceInterface.InterruptTimeout));

                foreach (var bundle in bundles)
                {
                    var reason = "device reported as lost by the lost device timer";

                    // Bundles that are already lost return early in the callee, so a silent device
                    // is reported once per loss rather than on every tick.
                    AddDeviceToLostDevicesCollection(bundle, reason);
                }
            }
        }

        private void AddDeviceToLostDevicesCollection(AntDeviceBundle bundle, string reason)
        {
            if (_lostDevices.Contains(bundle))
            {
                return;
            }

            // The bundle is recorded as lost even when DoDeviceMissing returns false or
            // DeviceInterface is null; only the DoDeviceLost notification depends on that result.
            _lostDevices.Add(bundle);
            if (bundle.DeviceInterface?.DoDeviceMissing() ?? false)
            {
                _deviceDiscoveryTracking.DoDeviceLost(bundle.DeviceInterface, reason);
            }
        }

        /// <summary>
        /// For AntBecameUnavailable, every device is reported lost and all collections are kept.
        /// For DeviceServiceDisposed, every device is disconnected, then both lists and the pending
        /// tracker are cleared. Any other reason throws NotImplementedException: on the first
        /// device, or after the loop when there are no devices.
        /// </summary>
        internal void Shutdown(AntShutdownReason reason)
        {
            lock (_syncRoot)
            {
                foreach (var device in _allDevices)
                {
                    if (reason == AntShutdownReason.AntBecameUnavailable)
                    {
                        _deviceDiscoveryTracking.DoDeviceLost(device.DeviceInterface, GetType().Name + " is shutting down");
                        continue;
                    }

                    if (reason == AntShutdownReason.DeviceServiceDisposed)
                    {
                        device.DeviceInterface.Disconnect();
                        continue;
                    }

                    throw new NotImplementedException();
                }

                if (reason == AntShutdownReason.AntBecameUnavailable)
                {
                    return;
                }

                if (reason != AntShutdownReason.DeviceServiceDisposed)
                {
                    throw new NotImplementedException();
                }

                _lostDevices.Clear();
                _allDevices.Clear();
                _pendingDevicesTracker.Clear();
            }
        }

        public void Handle(AntResponse response)
        {
            var selectHandler = false;
            lock (_syncRoot)
            {
                // Collects the channel ids of PowerBeam devices that are connected, connecting or
                // interrupted.
                var pbIds = _allDevices
                    .Select(adb => adb.DeviceInterface)
                    .Where(device => device.State == DeviceState.Connected ||
                                     device.State == DeviceState.Connecting ||
                                     device.State == DeviceState.Interrupted)
                    .OfType<PowerBeamDevice>()
                    .Select(pbp => new AntChannelId(pbp.Id))
                    .ToList();

                var extResponse = response as IExtendedAntResponse;
                // An extended response is dropped when its device number matches an active
                // PowerBeam but its type id differs. Example: with a PowerBeam on device number
                // 1234 active, a response for 1234 under any other type id returns here and
                // reaches no handler.
                if (pbIds.Any() &&
                    extResponse != null &&
                    pbIds.Any(pbId => pbId.DeviceNumber == extResponse.AntChannelId.DeviceNumber && pbId.DeviceTypeId != extResponse.AntChannelId.DeviceTypeId))
                {
                    return;
                }

                selectHandler = true;
            }

            if (!selectHandler)
            {
                return;
            }

            // The handler is chosen and run after the lock is released, so handler work does not
            // hold _syncRoot. A response that no handler accepts is ignored.
            var handler = _handlers.FirstOrDefault(h => h.CanHandle(response));
            if (handler != null)
            {
                handler.Handle(response, this);
            }
        }

        /// <summary> 
        /// The device might be newly created then it is returned,or it may be already created.
        /// Caller must check it might be null because the Device's optional criteria is not met.
        /// </summary>
        public AbstractAntNonAndroidDevice GetOrCreateDeviceForChannel(byte messageId,
                                                                       AntChannelId channelId,
                                                                       Func<AbstractAntNonAndroidDevice.SharedCreationParameters,AbstractAntNonAndroidDevice> deviceFactory)
        {
            AbstractAntNonAndroidDevice device;
            lock (_syncRoot)
            {
                // An existing bundle returns the same device instance on every later call for that
                // type and number, without consulting the pending tracker.
                var adb = _allDevices.FirstOrDefault(adb1 => adb1.ChannelId.DeviceTypeId == channelId.DeviceTypeId && adb1.ChannelId.DeviceNumber == channelId.DeviceNumber);
                if (adb != null)
                {
                    if (adb.Device == null)
                    {
                        throw new Exception("MasterAntHandle had a bundle but no device instance.");
                    }

                    return adb.Device;
                }

                // When no bundle exists, the pending tracker builds the device with the given
                // factory and a fresh set of shared creation parameters. A null result records
                // nothing and announces nothing.
                device = _pendingDevicesTracker.CreateDevice(channelId, messageId, deviceFactory, _creationParamsFactory);
                if (device == null)
                {
                    return null;
                }

                // Only PowerBeam devices get this subscription. DistinctUntilChanged drops
                // repeated states, and the callback reads device.State rather than the emitted
                // value.
                if (device is PowerBeamDevice)
                {
                    //once the pb connects, disconnect any other active sensors sharing its device number
                    device.DeviceStateChanged
                        .Select(d1 => d1.State)
                        .DistinctUntilChanged()
                        .Subscribe(d =>
                        {
                            if (device.State != DeviceState.Connected)
                            {
                                return;
                            }
                            lock (_syncRoot)
                            {
                                // Matching bundles share the PowerBeam's device number, have a
                                // different type and are in an active state. ToList copies them
                                // before Disconnect is called, so any state callbacks raised by
                                // Disconnect do not run while the list is still being enumerated.
                                _allDevices.Where(adb2 =>
                                    adb2.ChannelId.DeviceNumber == channelId.DeviceNumber &&
                                    (adb2.ChannelId.DeviceTypeId != channelId.DeviceTypeId &&
                                     (adb2.DeviceInterface.State == DeviceState.Connected ||
                                      adb2.DeviceInterface.State == DeviceState.Connecting ||
                                      adb2.DeviceInterface.State == DeviceState.Interrupted)))
                                    .ToList()
                                    .ForEach(adb3 => adb3.DeviceInterface.Disconnect());
                            }
                        });
                }

                // LastMessage starts at creation time, so the lost-device timer counts the timeout
                // from now instead of treating the new bundle as long silent.
                var created = new AntDeviceBundle
                {
                    ChannelId = channelId,
                    Device = device,
                    LastMessage = _deviceScheduler.Now
                };

                _allDevices.Add(created);

                // Acts only once the device reaches Disconnected, and reports a loss only if the
                // bundle is in _lostDevices at that moment.
                created.Device.DeviceStateChanged.Subscribe(_ =>
                                {
                                    if (created.DeviceInterface.State != DeviceState.Disconnected)
                                    {
                                        return;
                                    }
                                    lock (_syncRoot)
                                    {
                                        //if the device disconnected itself from an interrupted state, it is not in a lost state so ask the device service to notify its clients
                                        if (!_lostDevices.Contains(created))
                                        {
                                            return;
                                        }
                                        _deviceDiscoveryTracking.DoDeviceLost(created.DeviceInterface,
                                                                                      "interrupted device was disconnected");
                                    }
                                });

                // Discovery is announced while the lock is still held, after the bundle is already
                // in _allDevices.
                _deviceDiscoveryTracking.DoDeviceDiscovered(created.Device);
            }

            return device;
        }

        /// <summary>
        /// Re-announces every device that is not currently lost. Lost devices are announced again
        /// only when DeviceUpdated sees data from them.
        /// </summary>
        internal void RefreshDiscoveredDevices()
        {
            lock (_syncRoot)
            {
                _allDevices.Where(d => !_lostDevices.Contains(d))
                    .ToList()
                    .ForEach(d => _deviceDiscoveryTracking.DoDeviceDiscovered(d.DeviceInterface));
            }
        }

        public void DeviceUpdated(AntChannelId channelId)
        {
            lock (_syncRoot)
            {
                // An unknown channel id makes this a no-op. A lost bundle is normally the same
                // object as the one in _allDevices, so its LastMessage is refreshed by both
                // assignments.
                var deviceBundle = _allDevices.FirstOrDefault(adb => adb.ChannelId.DeviceTypeId == channelId.DeviceTypeId && adb.ChannelId.DeviceNumber == channelId.DeviceNumber);
                var lostDeviceBundle = _lostDevices.FirstOrDefault(adb => adb.ChannelId.DeviceTypeId == channelId.DeviceTypeId && adb.ChannelId.DeviceNumber == channelId.DeviceNumber);

                if(deviceBundle != null)
                {
                    deviceBundle.LastMessage = _deviceScheduler.Now;
                }

                if(lostDeviceBundle == null)
                {
                    //device is not in lost device list, no work to do
                    return;
                }

                // The bundle leaves the lost list first, so later timer checks and Disconnected
                // callbacks treat it as active. Discovery is then announced and the device is told
                // it is no longer missing.
                _lostDevices.Remove(lostDeviceBundle);
                _deviceDiscoveryTracking.DoDeviceDiscovered(lostDeviceBundle.DeviceInterface);
                lostDeviceBundle.DeviceInterface.DoDeviceUnmissing();
                lostDeviceBundle.LastMessage = _deviceScheduler.Now;
            }
        }
    }
}
