/*
 * Recognises capabilities responses by their message id and reads the channel and network limits
 * from fixed byte positions in the message contents.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class CapabilitiesHandler : IAntHandler
    {
        public bool CanHandle(AntResponse response)
        {
            return response.MessageId == ANTMessageID.CAPABILITIES_0x54;
        }

        public void Handle(AntResponse response, MasterAntHandler masterAntHandler)
        {
            byte maxAntChannels = response.MessageContents[3];
            byte maxNetworks = response.MessageContents[4];
            byte standardOptions = response.MessageContents[4];
        }
    }
}
