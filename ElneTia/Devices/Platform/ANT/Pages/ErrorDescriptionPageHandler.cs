/*
 * Logs every page 87 payload as a hyphen-separated hex string under the "AntErrorDescriptionPage"
 * tag; the page is not parsed any further or passed to the device.
 */
using System;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class ErrorDescriptionPageHandler : IPageHandler
    {
        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 87;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            TrackingLastFileLogger.Log(BitConverter.ToString(dataPayload), "AntErrorDescriptionPage");
        }
    }
}
