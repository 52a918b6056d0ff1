using ElneTia.Devices.Client;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;

namespace ElneTia.Devices.Platform.Bluegiga
{
    /// <summary>
    /// Interface lives here to get around the apparent need to bring in static dependencies to ElneTia.Devices being brought in by indirect
    /// reference from ElneTia.Core. Never found the source.
    /// </summary>
    public interface IBluegigaDeviceFactory : IDeviceDetector
    {
        /// <summary>
        /// Builds a Bluegiga device for the id and advertising data, bound to the adapter passed
        /// in.
        /// </summary>
        AbstractBluegigaDevice Create(string id, AdvertisingData advertisingData, DeviceService deviceService, IBluegigaAdapter hardwareAdapter);
    }
}
