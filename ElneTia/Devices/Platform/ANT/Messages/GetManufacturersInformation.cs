/*
 * Requests data page 0x50 through RequestDataPage and leaves the descriptors and transmission
 * response at their defaults.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class GetManufacturersInformation : RequestDataPage
    {
        public GetManufacturersInformation(byte channel) : base(channel, (byte)0x50)
        {
        }
    }
}
