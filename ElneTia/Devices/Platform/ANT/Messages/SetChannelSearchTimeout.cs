/*
 * Builds the channel search timeout command (0x44): the channel and a one-byte timeout. The
 * timeout is passed through as given, with no range check or unit conversion here.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetChannelSearchTimeout : IANTMessage
    {
        private readonly byte _channel;
        private readonly byte _timeout;

        public SetChannelSearchTimeout(byte channel, byte timeout)
        {
            _channel = channel;
            _timeout = timeout;
        }

        public ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.CHANNEL_SEARCH_TIMEOUT_0x44,
                Size = 2,
                Data = new byte[] { _channel, _timeout }
            };
        }
    }
}
