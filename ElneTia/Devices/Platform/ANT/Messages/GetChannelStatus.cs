/*
 * Builds a request-message command (0x4D) that asks for one channel's status message (0x52). The
 * channel goes in the first data byte. The class defines no response matching of its own.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetChannelStatus : IANTMessage
    {
        private readonly byte _channel;

        public GetChannelStatus(byte channel)
        {
            _channel = channel;
        }

        public ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.REQUEST_MESSAGE_0x4D,
                Size = 2,
                Data = new [] {_channel, (byte) ANTMessageID.CHANNEL_STATUS_0x52}
            };
        }
    }
}
