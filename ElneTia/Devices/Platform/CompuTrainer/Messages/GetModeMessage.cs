/*
 * Outgoing mode query whose ToString gives the command text "-getMode".
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class GetModeMessage
    {
        public override string ToString()
        {
            return $"-getMode";
        }
    }
}
