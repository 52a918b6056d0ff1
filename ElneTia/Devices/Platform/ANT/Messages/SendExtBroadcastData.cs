/*
 * Builds a 13-byte extended broadcast data message (0x5D). It holds the channel, eight payload
 * bytes, then the channel ID fields: device number, device type and transmission type. The device
 * type must fit in seven bits because the top bit carries the pairing flag.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SendExtBroadcastData : IANTMessage
    {
        private readonly byte _channelNum;
        private readonly ushort _deviceNumber;
        private readonly bool _pairingEnabled;
        private byte _deviceTypeId;
        private readonly byte _transmissionTypeId;
        private readonly byte[] _dataPayload;

        public SendExtBroadcastData(byte channelNum, ushort deviceNumber, bool pairingEnabled, byte deviceTypeId, byte transmissionTypeId, byte[] dataPayload)
        {
            _channelNum = channelNum;
            _deviceNumber = deviceNumber;
            _pairingEnabled = pairingEnabled;
            _deviceTypeId = deviceTypeId;
            _transmissionTypeId = transmissionTypeId;
            _dataPayload = dataPayload;
        }

        public ANTMessage GetMessage()
        {
            // The check runs in GetMessage, not in the constructor, so a bad value throws only
            // when the message is built.
            if (_deviceTypeId > 127)
            {
                throw new Exception("Device Type ID is larger than 127");
            }

            var deviceTypeId = _deviceTypeId;
            if (_pairingEnabled)
            {
                // Example: device type 17 (0x11) with pairing on becomes 0x91.
                deviceTypeId |= 0x80;
            }

            // Only payload indexes 0–7 are read; a shorter array throws IndexOutOfRangeException,
            // and extra bytes are ignored. The device number goes out little-endian: 0x1234 is
            // sent as 0x34, 0x12.
            return new ANTMessage
            {
                Id = (byte) ANTMessageID.EXT_BROADCAST_DATA_0x5D,
                Size = 13,
                Data = new[]
                {
                    _channelNum,
                    _dataPayload[0],
                    _dataPayload[1],
                    _dataPayload[2],
                    _dataPayload[3],
                    _dataPayload[4],
                    _dataPayload[5],
                    _dataPayload[6],
                    _dataPayload[7],
                    (byte) (_deviceNumber & 0xFF),
                    (byte) ((_deviceNumber >> 8) & 0xFF),
                    deviceTypeId,
                    _transmissionTypeId
                }
            };
        }
    }
}
