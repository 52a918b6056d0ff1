/*
 * Read-only startup switches for hardware detection, verbosity, Jest mode and the NetworkType
 * values given as Pipe.
 */
using ElneTia.Devices.Studio;

namespace ElneTia.Embedded
{
    public interface IStartupOptions
    {
        bool DisableBluetooth { get; }

        bool DisableAntDongleDetection { get; }

        bool IsVerbose { get; }

        NetworkType[] Pipe { get; }

        bool ForJest { get; }
    }
}
