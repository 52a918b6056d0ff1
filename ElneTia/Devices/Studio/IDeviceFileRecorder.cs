using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio
{
    /// <summary>
    /// A recorder of a device network's traffic whose log files are managed with the others.
    /// </summary>
    public interface IDeviceFileRecorder : ILogFileManager
    {
    }
}
