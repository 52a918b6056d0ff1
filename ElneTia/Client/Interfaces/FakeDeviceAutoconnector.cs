/*
 * Connects devices that were registered by id as soon as discovery reports them. The constructor
 * subscribes to the discovery source's DeviceDiscovered stream. RegisterDeviceForAutoconnect adds
 * ids to a list that is shared with that handler under a lock. The first discovery of a matching
 * device consumes the registration, and Sleep, Wake and RetryAutoconnections do nothing.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public class FakeDeviceAutoconnector : IDeviceAutoconnector
    {
        private readonly IUserFacingDeviceDiscovery _userFacingDeviceDiscovery;
        private List<string> _registeredForAutoconnect = new List<string>();

        public FakeDeviceAutoconnector
        (
            IUserFacingDeviceDiscovery userFacingDeviceDiscovery
        )
        {
            _userFacingDeviceDiscovery = userFacingDeviceDiscovery;

            _userFacingDeviceDiscovery.DeviceDiscovered.Subscribe((device) =>
            {
                // Notifications for devices that the discovery service does not report as
                // discovered are ignored, and the registration stays in place.
                if (!_userFacingDeviceDiscovery.IsDeviceDiscovered(device))
                {
                    return;
                }

                lock (_registeredForAutoconnect)
                {
                    if (!_registeredForAutoconnect.Contains(device.Id))
                    {
                        return;
                    }

                    // Removal happens whether or not Connect is called, so a device that is not
                    // Disconnected must be registered again.
                    _registeredForAutoconnect.Remove(device.Id);
                }

                if (device.State == DeviceState.Disconnected)
                {
                    device.Connect();
                }
            });
        }

        public void RegisterDeviceForAutoconnect(string deviceId)
        {
            lock (_registeredForAutoconnect)
            {
                // Duplicate ids are allowed, and each Remove takes out only one entry, so an id
                // added twice survives one discovery.
                _registeredForAutoconnect.Add(deviceId);
            }
        }

        public void Sleep()
        {
        }

        public void Wake()
        {
        }

        public void RetryAutoconnections()
        {
        }

    }
}
