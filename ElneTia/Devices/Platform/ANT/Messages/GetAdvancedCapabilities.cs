/*
 * Requests data page 0x02 with first descriptor 0xFD; the second descriptor stays 0xFF.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetAdvancedCapabilities : RequestDataPage
    {
        public GetAdvancedCapabilities(byte channel) : base(channel, (byte)0x02, descriptorByte1: 0xFD)
        {
        }
    }
}
