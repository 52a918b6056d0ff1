/*
 * Socket command that starts calibration on the device with DeviceId, looked up as an
 * ICalibratable and named by this class for the lookup.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class Calibrate : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public Calibrate(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        public void Execute(WebSocketSession session)
        {
            // When the lookup returns null, the ?. operator skips Calibrate and the command does
            // nothing.
            _deviceDiscoveryTracking.GetDeviceOfType<ICalibratable>(DeviceId, GetType().Name)?.Calibrate();
        }
    }
}
