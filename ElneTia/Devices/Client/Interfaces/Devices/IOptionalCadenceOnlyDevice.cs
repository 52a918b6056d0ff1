/*
 * Power device that adds one settable boolean flag, OutputCadenceOnly.
 */
namespace ElneTia.Devices.Client.Interfaces.Devices
{
    public interface IOptionalCadenceOnlyDevice : IPowerDevice
    {
        bool OutputCadenceOnly { get; set; }
    }
}
