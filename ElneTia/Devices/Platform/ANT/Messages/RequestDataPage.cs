/*
 * Builds a data-page request, sent as a nine-byte broadcast data message (0x4F) on the channel.
 * Subclasses only choose the requested page and the descriptors. A null descriptor becomes 0xFF,
 * and the transmission-response byte defaults to 0x04.
 */
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class RequestDataPage : AcknowledgeMessage
    {
        /// <summary>
        /// Holds the same value as the inherited Channel and supplies the first data byte.
        /// </summary>
        private readonly byte _channel;
        private readonly byte _page;

        private byte _descriptorByte1;   // BL style identifier
        private byte _descriptorByte2;
        private readonly byte _requestedTransmissionResponse;

        public RequestDataPage(byte channel, byte page, byte? descriptorByte1 = null, byte? descriptorByte2 = null, byte requestedTransmissionResponse = 0x04) : base(channel)
        {
            _channel = channel;
            _page = page;
            // The null-coalescing operator makes 0xFF the value when no descriptor is given.
            _descriptorByte1 = descriptorByte1 ?? 0xFF;
            _descriptorByte2 = descriptorByte2 ?? 0xFF;
            _requestedTransmissionResponse = requestedTransmissionResponse;
        }

        public override ANTMessage GetMessage()
        {
            // Byte order: channel, the fixed 0x46, two 0xFF bytes, both descriptors, the
            // transmission response, the requested page, then a constant 1.
            var data = new[]
            {
                _channel,
                (byte)0x46,                     // page number
                (byte)0xFF,                     // sub-page
                (byte)0xFF,                     // reserved
                _descriptorByte1,               // descriptor 0
                _descriptorByte2,               // descriptor 1
                _requestedTransmissionResponse, // each bit turns on/off requested transmission response from the DC. bit 2 is enable for all tx responses.
                _page,                          // requested page
                (byte)1                          // always 1
            };

            // Size is taken from the array, so it stays equal to the nine bytes built above.
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.BROADCAST_DATA_0x4F,
                Size = (byte)data.Length,
                Data = data
            };
        }
    }
}
