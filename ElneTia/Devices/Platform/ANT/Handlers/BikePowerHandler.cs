/*
 * Accepts ANT responses that carry extended channel data with device type 11 and also carry a data
 * payload, and creates a PowerDevice for each such device id.
 */
using ElneTia.Devices.Platform.ANT;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class BikePowerHandler : AbstractAntHandler
    {
        public override bool CanHandle(Platform.ANT.AntResponse response) =>
            response is IExtendedAntResponse a &&
            (int) a.AntChannelId.DeviceTypeId == 11 &&
            response is IDataAntResponse;

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id) =>
            new PowerDevice(sharedParams, id);
    }
}
