/*
 * Turns page 82 into a battery percentage and passes it to the constructor's callback.
 */
using System;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class BatteryStatusPageHandler : IPageHandler
    {
        private readonly Action<double?> _callback;

        public BatteryStatusPageHandler(Action<double?> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 82;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // Mask 112 keeps bits 4 to 6 of byte 7, giving a value from 0 to 7; for example, byte
            // 0x35 yields 3.
            _callback.Invoke(((AntBatteryStatus)((dataPayload[7] & 112) >> 4)).ToPercent());
        }
    }
}
