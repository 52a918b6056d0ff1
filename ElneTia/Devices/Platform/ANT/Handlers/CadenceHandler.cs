/*
 * Claims data responses in extended format whose channel device type id is 122, and builds an
 * AntCadenceDevice for each new id. Responses that lack either interface are rejected.
 */
using ElneTia.Devices.Platform.ANT.LegacyPages;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class CadenceHandler : AbstractAntHandler
    {
        public override bool CanHandle(AntResponse response)
        {
            return response is IExtendedAntResponse extendedAntResponse && 
                   extendedAntResponse.AntChannelId.DeviceTypeId == 122 && 
                   response is IDataAntResponse;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new AntCadenceDevice(sharedParams, id);
        }
    }
}
