/*
 * Socket command that sets the wheel circumference on the IHasWheelCircumference device with
 * DeviceId; it does nothing when no such device is found.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class SetWheelCircumference : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public SetWheelCircumference(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        /// <summary>
        /// Assigned to the device unchanged; this command applies no unit conversion or range
        /// check.
        /// </summary>
        public double WheelCircumference;

        public void Execute(WebSocketSession session)
        {
            IHasWheelCircumference hasWheelCircumference = _deviceDiscoveryTracking.GetDeviceOfType<IHasWheelCircumference>(DeviceId, GetType().Name);
            if (hasWheelCircumference != null)
            {
                hasWheelCircumference.WheelCircumference = WheelCircumference;
            }
        }
    }
}
