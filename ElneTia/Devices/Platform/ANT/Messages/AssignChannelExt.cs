/*
 * Builds the assign-channel command (0x42) as a four-byte payload: the channel number, the channel
 * type cast to a byte, the network number, and an extended-assignment byte. That last byte always
 * carries the background-scanning flag. The class implements only IANTMessage, so it has no
 * response matching of its own.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class AssignChannelExt : IANTMessage
    {
        private readonly byte _channel;
        private readonly ChannelType _channelType;
        private readonly byte _network;

        public AssignChannelExt(byte channel, ChannelType channelType, byte network)
        {
            _channel = channel;
            _channelType = channelType;
            _network = network;
        }

        public ANTMessage GetMessage()
        {
            // Size must equal the Data length, which is four bytes here.
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.ASSIGN_CHANNEL_0x42,
                Size = 4,
                Data = new[] { _channel, (byte)_channelType, _network, (byte)ChannelExtendedAssignmentFlags.EnableBackgroundScanning }
            };
        }
    }
}
