/*
 * Socket command that cancels calibration on the ICalibratable device with DeviceId, passing this
 * class's name to the lookup.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class CancelCalibration : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public CancelCalibration(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        public void Execute(WebSocketSession session)
        {
            // A null lookup result makes the ?. operator skip CancelCalibration, so an unknown id
            // does nothing.
            _deviceDiscoveryTracking.GetDeviceOfType<ICalibratable>(DeviceId, GetType().Name)?.CancelCalibration();
        }
    }
}
