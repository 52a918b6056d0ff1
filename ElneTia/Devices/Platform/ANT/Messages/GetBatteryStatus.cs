/*
 * Requests page 0x52 and passes the optional battery identifier as the first descriptor; leaving
 * it null sends 0xFF.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetBatteryStatus : RequestDataPage
    {
        public GetBatteryStatus(byte channel, byte? batteryIdentifier = null) : base(channel, (byte)0x52, descriptorByte1: batteryIdentifier)
        {
        }
    }
}
