/*
 * Decodes speed-only sensor pages. After the base class handles background pages, bytes 4–7 give
 * the wheel event time and revolution count. A RotationData turns these into wheel rpm, which is
 * then converted to speed using the wheel circumference.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class SpeedDevicePagesHandler : LegacyBackgroundPagesHandler
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly Func<double> _wheelCircumference;
        private readonly Action<double?> _speedHandler;
        private RotationData _rotationData = new RotationData();

        public SpeedDevicePagesHandler(IDeviceScheduler deviceScheduler, Func<double> wheelCircumference, Action<double?> speedHandler,
            Action<int> manufacturerIdHandler, Action<int> productIdHandler, Action<double?> batteryLevelHandler)
            : base(manufacturerIdHandler, productIdHandler, batteryLevelHandler)
        {
            _deviceScheduler = deviceScheduler;
            _wheelCircumference = wheelCircumference;
            _speedHandler = speedHandler;
        }

        public override void HandlePage(byte[] page)
        {
            base.HandlePage(page);

            var update = page[4] | page[5] << 8;
            var count = page[6] | page[7] << 8;
            var speedRpm = _rotationData.CalculateRpm(_deviceScheduler.Now, update, count);
            // A null rpm, from the first page or a gap over 63 s, is passed on as a null speed.
            // Otherwise the circumference callback is read afresh for each page, so a changed
            // wheel size applies to the next reading.
            if (speedRpm != null)
            {
                _speedHandler(speedRpm.Value.CalculateSpeed(_wheelCircumference()));
            }
            else
            {
                _speedHandler(null);
            }
        }
    }
}
