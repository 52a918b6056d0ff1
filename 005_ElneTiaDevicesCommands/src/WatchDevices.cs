using ElneTia.Device.Commands.Interfaces;

namespace ElneTia.Devices.Commands
{
    /// <summary>
    /// Execute ignores its arguments and has no effect.
    /// </summary>
    public class WatchDevices : IDeviceCommand
    {
        public string Name { get; } = "watchDevices";

        public void Execute(string[] args)
        { }
    }
}
