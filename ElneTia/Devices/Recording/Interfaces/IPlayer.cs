/*
 * Bundles the ANT, Bluegiga, console and CompuTrainer players behind one object, alongside an
 * Initialize method and a script set by file path.
 */
namespace ElneTia.Devices.Recording.Interfaces
{
    public interface IPlayer
    {
        void Initialize();
        void SetScript(string filePath);

        IANTHardwareConnectorPlayer ANTHardwareConnectorPlayer { get; }
        IBluegigaHardwareConnectorPlayer BluegigaHardwareConnectorPlayer { get; }
        IConsolePlayer ConsolePlayer { get; }
        ICompuTrainerConnectorPlayer CompuTrainerConnectorPlayer { get; }
    }
}
