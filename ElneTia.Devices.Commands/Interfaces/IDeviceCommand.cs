/*
 * Contract for a named console command that runs with raw string arguments.
 */
namespace ElneTia.Device.Commands.Interfaces
{
    public interface IDeviceCommand
    {
        string Name { get; }

        void Execute(string[] args);
    }
}
