/*
 * Descriptive identity of a device: id, name, network, category and sensor type, as passed to
 * pairing and device-information streams.
 */
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceInformation
    {
        string Id { get; }

        string Name { get; }

        NetworkType Network { get; }

        DeviceCategory DeviceCategory { get; }

        SensorType SensorType { get; }
    }
}
