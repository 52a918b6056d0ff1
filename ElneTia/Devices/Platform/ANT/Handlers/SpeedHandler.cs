/*
 * Routes ANT responses to a speed device. CanHandle accepts a response only if it is both an
 * extended response whose channel ID has DeviceTypeId 123 and a data response, and CreateDevice
 * builds an AntSpeedDevice.
 */
namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class SpeedHandler : AbstractAntHandler
    {
        public override bool CanHandle(AntResponse response)
        {
            // The property pattern also fails when AntChannelId is null, so such responses fall
            // through to false.
            if (response is IExtendedAntResponse { AntChannelId: { DeviceTypeId: 123 } } && response is IDataAntResponse)
            {
                return true;
            }
            return false;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new AntSpeedDevice(sharedParams, id);
        }
    }
}
