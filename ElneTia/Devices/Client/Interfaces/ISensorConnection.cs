/*
 * Sensor connection contract exposing only a string Id, like IDeviceConnector.
 */
using System.Reactive;
using System.Reactive.Linq;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface ISensorConnection
    {
        string Id { get; }
    }
}
