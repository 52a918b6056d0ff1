namespace ElneTia.Devices.Platform.CompuTrainer.Interfaces
{
    /// <summary>
    /// A message parsed from the CompuTrainer's output.
    /// </summary>
    public interface IOuputMessage
    {
    }
}
