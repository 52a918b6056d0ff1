/*
 * Outgoing gradient command. ToString formats the value with the current culture, so 2.5 gives
 * "-setGradient 2.5" where '.' is the decimal separator.
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class SetGradientMessage
    {
        public SetGradientMessage(double gradient)
        {
            Gradient = gradient;
        }

        public double Gradient { get; private set; }

        public override string ToString()
        {
            return $"-setGradient {Gradient}";
        }
    }
}
