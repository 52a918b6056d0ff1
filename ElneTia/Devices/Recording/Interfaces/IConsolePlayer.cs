/*
 * Runs a console command passed in as its full command string.
 */
namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IConsolePlayer
    {
        void DoExecute(string fullCommand);
    }
}
