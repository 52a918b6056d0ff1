/*
 * Identifies a PowerBeam Pro device. It must be on the ANT network and its id string must contain
 * the segment ":24:".
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Devices.Extensions
{
    public static class DeviceInformationExtensions
    {
        public static bool IsPowerBeamPro(this IDeviceInformation deviceInformation)
        {
            return deviceInformation.Network == NetworkType.Ant
                   && deviceInformation.Id.Contains(":24:");
        }
    }
}
