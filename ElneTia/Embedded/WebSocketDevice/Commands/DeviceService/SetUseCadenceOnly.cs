/*
 * Socket command that switches a device's cadence-only output on or off, for the
 * IOptionalCadenceOnlyDevice with DeviceId; it does nothing when the lookup returns null.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class SetUseCadenceOnly : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public SetUseCadenceOnly(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        /// <summary>
        /// Copied unchanged into OutputCadenceOnly, so false turns cadence-only output off again.
        /// </summary>
        public bool UseCadenceOnly { get; set; }

        public void Execute(WebSocketSession session)
        {
            IOptionalCadenceOnlyDevice cadenceOnlyDevice = _deviceDiscoveryTracking.GetDeviceOfType<IOptionalCadenceOnlyDevice>(DeviceId, GetType().Name);
            if (cadenceOnlyDevice != null)
            {
                cadenceOnlyDevice.OutputCadenceOnly = UseCadenceOnly;
            }
        } 
    }
}
