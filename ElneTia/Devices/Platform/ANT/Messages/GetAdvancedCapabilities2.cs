/*
 * Requests data page 0x02 with first descriptor 0xFE. This is the same page as
 * GetAdvancedCapabilities with a different descriptor.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetAdvancedCapabilities2 : RequestDataPage
    {
        public GetAdvancedCapabilities2(byte channel) : base(channel, (byte)0x02, descriptorByte1: 0xFE)
        {
        }
    }
}
