/*
 * Picks out ANT data responses whose extended channel id has device type 24 and builds a
 * PowerBeamDevice for each id. CanHandle decides which responses this handler claims, and
 * CreateDevice builds the device from the shared parameters and id.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class PowerBeamHandler : AbstractAntHandler
    {
        #region Overrides of AbstractAntHandler

        /// <summary>
        /// Claims any data response with device type 24 that carries an extended channel id,
        /// whatever its transmission type.
        /// </summary>
        public override bool CanHandle(AntResponse response)
        {
            var extendedResponse = response as IExtendedAntResponse;
            // A response without an extended channel id has no device type to test, so it is
            // refused first.
            if (extendedResponse == null) return false;
            if (extendedResponse.AntChannelId.DeviceTypeId != 24) return false;
            // A matching type alone is not enough; type-24 responses without a data payload are
            // refused.
            return response is IDataAntResponse;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new PowerBeamDevice(sharedParams, id);
        }

        #endregion
    }
}
