/*
 * Decodes heart-rate sensor pages. The base class handles background pages, then the heart rate
 * from byte 7 is passed to the callback.
 */
using System;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class HeartrateDevicePagesHandler : LegacyBackgroundPagesHandler
    {
        private readonly Action<int?> _heartRateHandler;

        public HeartrateDevicePagesHandler(Action<int?> heartRateHandler, Action<int> manufacturerIdHandler, Action<int> productIdHandler, Action<double?> batteryLevelHandler)
            : base(manufacturerIdHandler, productIdHandler, batteryLevelHandler)
        {
            _heartRateHandler = heartRateHandler;
        }

        public override void HandlePage(byte[] page)
        {
            base.HandlePage(page);

            var heartRate = page[7];
            // Values 0 and 255 are reported as null, so listeners get no reading rather than a
            // rate. Any other byte, such as 72, is passed on unchanged.
            if (heartRate != 0 && 255 != heartRate)
            {
                _heartRateHandler(heartRate);
            }
            else
            {
                _heartRateHandler(null);
            }
        }
    }
}
