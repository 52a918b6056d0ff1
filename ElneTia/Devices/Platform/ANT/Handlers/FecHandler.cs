
/*
 * Picks out ANT responses that come from FE-C devices and carry data, and builds an FecDevice from
 * the shared creation parameters and an id for them.
 */
namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class FecHandler : AbstractAntHandler
    {
        public override bool CanHandle(AntResponse response)
        {
            // Only extended responses from FE-C device type 17 carrying a data payload create a
            // device.
            if (response is IExtendedAntResponse antResponse && antResponse.AntChannelId.DeviceTypeId == (byte)AntReferenceLibrary.ANTDeviceType.FEC_17)
            {
                // An FE-C response without a data payload is declined here, just like a response
                // from another device type.
                return response is IDataAntResponse;
            }

            return false;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new FecDevice(sharedParams, id);
        }
    }
}
