namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    /// <summary>
    /// Marks a command that sets the trainer's mode; the queue keeps only the latest one waiting.
    /// </summary>
    public interface ITrainerModeCommand : IANTCommand
    {
    }
}
