/*
 * Base for messages aimed at one channel. It keeps the channel number and, by default, treats any
 * response whose first content byte equals that channel as belonging to this message.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public abstract class ChannelCorrelatedMessage : IResponseCorrelatingMessage
    {
        protected ChannelCorrelatedMessage(byte channel)
        {
            Channel = channel;
        }

        public byte Channel { get; }

        /// <summary>
        /// Subclasses may narrow this test, and ChannelMessageCorrelatedMessage does.
        /// </summary>
        public virtual bool CorrelatesToResponse(AntResponse response)
        {
            return response.MessageContents[0] == Channel;
        }

        public abstract ANTMessage GetMessage();
    }
}
