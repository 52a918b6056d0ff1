/*
 * Socket command that connects the already discovered device whose id is DeviceId, found through
 * the user-facing device discovery.
 */
using System;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class ConnectDevice : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public ConnectDevice(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        public void Execute(WebSocketSession c)
        {
            IDevice device = _deviceDiscoveryTracking.GetDiscoveredDevice(DeviceId);
            // An id with no discovered device only writes a console line and returns, so the
            // caller gets no error.
            if (device == null)
            {
                Console.WriteLine($"Cannot connect to device. Device not found {DeviceId}.");
                    return;
            }
            device.Connect();
        }
    }
}
