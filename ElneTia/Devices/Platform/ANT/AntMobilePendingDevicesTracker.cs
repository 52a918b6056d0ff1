/*
 * Creates every device at once by calling the given factory, whatever the channel id or page
 * number, and keeps no state, so Clear has nothing to reset.
 */
using System;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public class AntMobilePendingDevicesTracker : IAntPendingDevicesTracker
    {
        public AbstractAntNonAndroidDevice CreateDevice(
            AntChannelId channelId,
            byte pageNumber,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters, AbstractAntNonAndroidDevice> deviceFactory,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters> creationParamsFactory)
        {
            return deviceFactory(creationParamsFactory());
        }

        public void Clear()
        {
        }
    }
}
