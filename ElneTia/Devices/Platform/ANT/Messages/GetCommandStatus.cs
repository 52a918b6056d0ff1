/*
 * Requests data page 0x47 with both descriptors at 0xFF and the default transmission response
 * 0x04.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetCommandStatus : RequestDataPage
    {
        public GetCommandStatus(byte channel) : base(channel, (byte)0x47)
        {
        }
    }
}
