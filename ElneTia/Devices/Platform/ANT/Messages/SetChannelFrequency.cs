/*
 * Builds the channel radio frequency command (0x45) with two bytes: the channel and the
 * RfFrequency value cast to a byte. Replies correlate by channel, response ID 0x40 and this
 * message ID.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetChannelFrequency : ChannelMessageCorrelatedMessage
    {
        private readonly RfFrequency _rfFreqOffset;

        public SetChannelFrequency(byte channel, RfFrequency rfFreqOffset) : base(channel, ANTMessageID.CHANNEL_RADIO_FREQ_0x45)
        {
            _rfFreqOffset = rfFreqOffset;
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage()
            {
                Id = (byte)MessageId,
                Size = 2,
                Data = new byte[] { Channel, (byte)_rfFreqOffset }
            };
        }
    }
}
