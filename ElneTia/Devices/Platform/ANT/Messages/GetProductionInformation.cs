/*
 * Requests data page 0x51 with every optional RequestDataPage argument left at its default.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetProductionInformation : RequestDataPage
    {
        public GetProductionInformation(byte channel) : base(channel, (byte)0x51)
        {
        }
    }
}
