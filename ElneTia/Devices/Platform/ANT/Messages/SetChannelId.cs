/*
 * Builds the five-byte set-channel-ID command (0x51): the channel, the device number low byte then
 * high byte, the device type with the pairing flag in its top bit, and the transmission type.
 * Replies correlate by channel, response ID 0x40 and this message ID.
 */
using System;
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetChannelId : ChannelMessageCorrelatedMessage
    {
        private readonly ushort _deviceNumber;
        private readonly bool _pairingEnabled;
        private byte _deviceTypeId;
        private readonly byte _transmissionTypeId;

        public SetChannelId(byte channelNum, ushort deviceNumber, bool pairingEnabled, byte deviceTypeId, byte transmissionTypeId) : base(channelNum, ANTMessageID.CHANNEL_ID_0x51)
        {
            _deviceNumber = deviceNumber;
            _pairingEnabled = pairingEnabled;
            _deviceTypeId = deviceTypeId;
            _transmissionTypeId = transmissionTypeId;
        }

        public override ANTMessage GetMessage()
        {
            // The limit keeps bit 7 free for the pairing flag. A value of 128 or more throws when
            // the message is built, not when the object is constructed.
            if (_deviceTypeId > 127)
            {
                throw new Exception("Device Type ID is larger than 127");
            }

            var deviceTypeId = _deviceTypeId;
            if (_pairingEnabled)
            {
                // Example: device type 11 (0x0B) with pairing on is sent as 0x8B, and device
                // number 513 (0x0201) is sent as 0x01, 0x02.
                deviceTypeId |= 0x80;
            }

            return new ANTMessage
            {
                Id = (byte) MessageId,
                Size = 5,
                Data = new[]
                {
                    Channel,
                    (byte)(_deviceNumber & 0xFF),
                    (byte)((_deviceNumber >> 8) & 0xFF),
                    deviceTypeId,
                    _transmissionTypeId
                }
            };
        }

    }
}
