/*
 * Builds the enable-extended-receive-messages command (0x66) with two bytes: the channel and the
 * on/off flag.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;
using System;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class EnableRxExtMessages : IANTMessage
    {
        private readonly byte _channel;
        private readonly bool _isEnabled;

        public EnableRxExtMessages(byte channel, bool isEnabled)
        {
            _channel = channel;
            _isEnabled = isEnabled;
        }

        public ANTMessage GetMessage()
        {
            // Convert.ToByte maps true to 1 and false to 0, so the second byte is always 0x01 or
            // 0x00.
            return new ANTMessage()
            {
                Id = (byte) ANTMessageID.ENABLE_EXT_RX_MESGS_0x66,
                Size = 2,
                Data = new [] { _channel, Convert.ToByte(_isEnabled)}
            };
        }
    }
}
