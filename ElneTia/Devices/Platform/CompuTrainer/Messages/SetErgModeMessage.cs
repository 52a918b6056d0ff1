/*
 * Outgoing command that switches to ERG mode; ToString yields "-setModeErg".
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class SetErgModeMessage
    {
        public override string ToString()
        {
            return $"-setModeErg";
        }
    }
}
