/*
 * Carries one CompuTrainer message as a single string payload.
 */
namespace ElneTia.Devices.HAL.CompuTrainer
{
    public class CompuTrainerMessage
    {
        public string Data { get; set; }
    }
}
