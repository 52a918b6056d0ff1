/*
 * Outgoing load command; ToString appends the integer, so 250 gives "-setLoad 250".
 */
namespace ElneTia.Devices.Platform.CompuTrainer.Messages
{
    public class SetLoadMessage
    {
        public SetLoadMessage(int load)
        {
            Load = load;
        }

        public int Load { get; private set; }

        public override string ToString()
        {
            return $"-setLoad {Load}";
        }
    }
}
