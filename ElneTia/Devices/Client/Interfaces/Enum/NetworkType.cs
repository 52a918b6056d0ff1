/*
 * Network kinds a device may use, including the Any and Unsupported markers.
 */
namespace ElneTia.Devices.Client.Interfaces.Enum
{
    public enum NetworkType
    {
        Bluegiga,
        Ant,
        Suunto,
        Any,
        Unsupported,
        Btle,
        CompuTrainer
    }
}
