/*
 * Outgoing command that switches to slope mode; ToString yields "-setModeSlope".
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class SetSlopeModeMessage
    {
        public override string ToString()
        {
            return $"-setModeSlope";
        }
    }
}
