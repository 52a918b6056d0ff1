/*
 * Socket command that sets the rider weight on the IRequiresRiderWeight device with DeviceId; it
 * does nothing when no such device is found.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class SetRiderWeight : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public SetRiderWeight(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        /// <summary>
        /// Weight in kilograms, copied unchanged into the device's RiderWeight property.
        /// </summary>
        public double WeightKg;

        public void Execute(WebSocketSession session)
        {
            IRequiresRiderWeight device = _deviceDiscoveryTracking.GetDeviceOfType<IRequiresRiderWeight>(DeviceId, GetType().Name);
            if (device != null)
            {
                device.RiderWeight = WeightKg;
            }
        }
    }
}
