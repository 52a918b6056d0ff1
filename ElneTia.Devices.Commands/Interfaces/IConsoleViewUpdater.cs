/*
 * Takes messages for the console view, each tagged with a level that defaults to Off.
 */
namespace ElneTia.Devices.Commands.Interfaces
{
    public interface IConsoleViewUpdater
    {
        void UpdateView(string message, ConsoleLogLevel level = ConsoleLogLevel.Off);
    }
}
