/*
 * Pairs and reconnects the signed-in member's saved devices that are set to autoconnect, limited
 * to the ANT, Bluegiga and BTLE networks. A BehaviorSubject holds the running state and starts as
 * true, so the constructor sets everything up at once. Each running change purges the running
 * lifetime and, while running, follows member changes. Each member change purges the logged-in
 * lifetime, rebuilds the list of device ids to autoconnect, pairs those devices, and then watches
 * discovered devices. Each listed id is connected at most once until the list is rebuilt. Sleep,
 * Wake and RetryAutoconnections drive the cycle by pushing values into the running state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Client.Services
{
    public class DeviceAutoconnector : IDeviceAutoconnector
    {
        private static readonly NetworkType[] _supportedNetworks = new NetworkType[]
        {
            NetworkType.Ant,
            NetworkType.Bluegiga,
            NetworkType.Btle
        };

        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IMemberService _memberService;
        private readonly IUserFacingDeviceDiscovery _userFacingDeviceDiscovery;
        private readonly Interfaces.IDevicePersistence _devicePersistance;
        private readonly IDeviceLifecycleController _deviceLifecycleController;
        /// <summary>
        /// Starting at true means the subscription in the constructor takes the running branch at
        /// once.
        /// </summary>
        private BehaviorSubject<bool> _isRunning = new BehaviorSubject<bool>(true);
        /// <summary>
        /// Ids still waiting for their first connect attempt. It is locked because discovery
        /// callbacks run on the device scheduler while member changes fill the list.
        /// </summary>
        private readonly List<string> _deviceIdsToAutoconnect = new List<string>();
        private LifetimeManager _whileRunning = new LifetimeManager();
        private LifetimeManager _whileLoggedIn = new LifetimeManager();

        public DeviceAutoconnector(IDeviceScheduler deviceScheduler, IMemberService memberService, IUserFacingDeviceDiscovery userFacingDeviceDiscovery, Interfaces.IDevicePersistence devicePersistance, IDeviceLifecycleController deviceLifecycleController)
        {
            _deviceScheduler = deviceScheduler;
            _memberService = memberService;
            _userFacingDeviceDiscovery = userFacingDeviceDiscovery;
            _devicePersistance = devicePersistance;
            _deviceLifecycleController = deviceLifecycleController;

            _isRunning.Subscribe(isRunning =>
            {
                _whileRunning.Purge();

                // _whileLoggedIn is registered with _whileRunning before the running check, so
                // this happens when sleeping as well as when awake.
                _whileRunning.Register(_whileLoggedIn);

                if (!_isRunning.Value) return;

                _whileRunning.Register(_memberService.CurrentMemberChanged.StartWith(_memberService.CurrentMember).Subscribe(member =>
                {
                    _whileLoggedIn.Purge();

                    if (member == null) return;

                    // Where is deferred, so this filter is enumerated twice: once to fill the id
                    // list and once for the pairing loop.
                    var nonAutoPairedDevicesConfiguredToAutoconnect = _devicePersistance
                        .GetDevicesConfiguredToAutoconnect(member.Id)
                        .Where(di => _supportedNetworks.Contains(di.Network));

                    lock (_deviceIdsToAutoconnect)
                    {
                        _deviceIdsToAutoconnect.Clear();
                        _deviceIdsToAutoconnect.AddRange(nonAutoPairedDevicesConfiguredToAutoconnect.Select(d => d.Id));
                    }

                    foreach (var deviceConfiguredToAutoconnect in nonAutoPairedDevicesConfiguredToAutoconnect)
                    {
                        _deviceLifecycleController.PairDevice(deviceConfiguredToAutoconnect);
                    }

                    // StartWith replays the devices that are already discovered, so devices found
                    // before sign-in or wake are considered too. Callbacks are moved onto the
                    // shared event-looper scheduler.
                    _whileLoggedIn.Register(_userFacingDeviceDiscovery.DeviceDiscovered.StartWith(_userFacingDeviceDiscovery.DiscoveredDevices).ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                        .Subscribe(device =>
                        {
                            // Discovery can report a device that is no longer discovered by the
                            // time the callback runs, so that case is skipped.
                            if (!_userFacingDeviceDiscovery.IsDeviceDiscovered(device)) return;

                            lock (_deviceIdsToAutoconnect)
                            {
                                if (!_deviceIdsToAutoconnect.Contains(device.Id))
                                {
                                    return;
                                }
                                // The id is removed before connecting, so later discovery events
                                // for the same device do not cause more connect attempts until the
                                // list is rebuilt.
                                _deviceIdsToAutoconnect.Remove(device.Id);
                            }

                            // Devices in any other state, such as connecting or connected, are
                            // left alone.
                            if (device.State == DeviceState.NotConnected || device.State == DeviceState.Disconnected)
                            {
                                device.Connect();
                            }
                        }));
                }));
            });
        }

        public virtual void Sleep()
        {
            _isRunning.OnNext(false);
        }

        public virtual void Wake()
        {
            _isRunning.OnNext(true);
        }

        /// <summary>
        /// Does nothing while asleep. Otherwise the false-then-true cycle rebuilds the id list and
        /// pairs the devices again, giving devices removed from the list another connect attempt.
        /// </summary>
        public virtual void RetryAutoconnections()
        {
            if (_isRunning.Value)
            {
                Sleep();
                Wake();
            }
        }
    }
}
