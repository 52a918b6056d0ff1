/*
 * The two ANT networks that IDeviceService.SetAntNetwork can select.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    public enum AntNetworkType
    { 
        AntPlus,
        Saris
    }
}
