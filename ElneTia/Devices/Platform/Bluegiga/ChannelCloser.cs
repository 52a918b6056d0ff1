/*
 * Closes Bluegiga channels by sending the connector one fixed five-byte message for each of
 * channels 0, 1 and 2.
 */
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

namespace ElneTia.Devices.Platform.Bluegiga
{
    public class ChannelCloser : IBluegigaChannelCloser
    {
        public void CloseChannels(IBluegigaHardwareConnector bluegigaHardwareConnector)
        {
            for (byte i = 0; i < 3; i++)
            {
                // The loop counter supplies the message's last byte.
                bluegigaHardwareConnector.SendMessage(new byte[] { 0, 1, 3, 0, i });
            }
        }
    }
}
