/*
 * Builds an extended broadcast data message (0x5D) from a payload the caller lays out, with the
 * channel byte in front. Unlike SendExtBroadcastData, it applies no layout or checks of its own.
 */
using System.Collections.Generic;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SendExtendedBroadcastData : IANTMessage
    {
        private readonly byte[] _message;

        public SendExtendedBroadcastData(byte channel, byte[] message)
        {
            // The combined array is built once here, so every GetMessage call returns the same
            // Data array.
            var messageWithChannel = new List<byte>(message.Length + 1);
            messageWithChannel.Add(channel);
            messageWithChannel.AddRange(message);

            _message = messageWithChannel.ToArray();
        }

        public ANTMessage GetMessage()
        {
            return new ANTMessage()
                   {
                       Id = (byte) ANTMessageID.EXT_BROADCAST_DATA_0x5D,
                       Size = (byte)_message.Length,
                       Data = _message
                   };
        }
    }
}
