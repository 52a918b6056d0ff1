/*
 * Builds a request-message command (0x4D) that asks for the capabilities message (0x54). Here the
 * first data byte is fixed at 0x00; GetChannelStatus fills that byte with a channel.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetCapabilities : IANTMessage
    {
        public ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.REQUEST_MESSAGE_0x4D,
                Size = 2,
                Data = new [] {(byte) 0x00, (byte) ANTMessageID.CAPABILITIES_0x54}
            };
        }
    }
}
