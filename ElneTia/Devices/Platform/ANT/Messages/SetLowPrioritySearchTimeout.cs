/*
 * Builds the low-priority search timeout command (0x63) with the channel and a one-byte timeout.
 * The timeout is sent unchanged, and no range check or conversion happens in this class.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetLowPrioritySearchTimeout : IANTMessage
    {
        private readonly byte _channel;
        private readonly byte _timeout;

        public SetLowPrioritySearchTimeout(byte channel, byte timeout)
        {
            _channel = channel;
            _timeout = timeout;
        }

        public ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.LP_SEARCH_TIMEOUT_0x63,
                Size = 2,
                Data = new byte[]
                {
                    _channel,
                    _timeout
                }
            };
        }
    }
}
