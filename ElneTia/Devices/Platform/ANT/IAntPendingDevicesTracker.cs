using System;

namespace ElneTia.Devices.Platform.ANT
{
    public interface IAntPendingDevicesTracker
    {
        /// <summary>
        /// Attempts to resolve a channel composed of id and pageNumber to a device. 
        /// </summary>
        AbstractAntNonAndroidDevice CreateDevice(
            AntChannelId channelId, 
            byte pageNumber, 
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters, AbstractAntNonAndroidDevice> deviceFactory,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters> creationParamsFactory
        );

        void Clear();
    }
}
