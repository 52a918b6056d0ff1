/*
 * Routes a received ANT response to the device owning its channel ID. The response is checked, the
 * master handler finds or creates the device, the device decodes the page, and the master handler
 * is told the device changed.
 */
using System;

namespace ElneTia.Devices.Platform.ANT
{
    public abstract class AbstractAntHandler : IAntHandler
    {
        public abstract bool CanHandle(AntResponse response);

        public abstract AbstractAntNonAndroidDevice CreateDevice(
            AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams,
            string id
        );

        public void Handle(AntResponse response, MasterAntHandler masterAntHandler)
        {
            var extResponse = response as IExtendedAntResponse;
            var dataResponse = response as IDataAntResponse;

            if (!CanHandle(response) || extResponse == null || dataResponse == null)
            {
                throw new ArgumentException((
                    "Cannot handle the response. Call CanHandle first to ensure the response can be handled."
                ));
            }

            // The factory only runs when no device exists for this channel ID yet. If the result
            // is null, the response is not processed.
            var device = masterAntHandler.GetOrCreateDeviceForChannel(
                (byte)response.MessageId,
                extResponse.AntChannelId,
                sharedParams => CreateDevice(
                    sharedParams,
                    extResponse.AntChannelId.ToStringId()
                )
            );

            if (device != null)
            {
                device.HandlePage(response, dataResponse.DataPayload);
                masterAntHandler.DeviceUpdated(extResponse.AntChannelId);
            }
        }
    }
}
