/*
 * Decodes cadence-only sensor pages. The base class first handles background pages, then this
 * handler reads the page's event time and revolution count. A RotationData owned by this instance
 * turns them into rpm, which goes to the cadence callback even when it is null.
 */
using System;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class CadenceDevicePagesHandler : LegacyBackgroundPagesHandler
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly Action<int?> _cadenceHandler;
        private RotationData _rotationData = new RotationData();

        public CadenceDevicePagesHandler(IDeviceScheduler deviceScheduler, Action<int?> cadenceHandler, Action<int> manufacturerIdHandler, Action<int> productIdHandler, Action<double?> batteryLevelHandler)
            : base(manufacturerIdHandler, productIdHandler, batteryLevelHandler)
        {
            _deviceScheduler = deviceScheduler;
            _cadenceHandler = cadenceHandler;
        }

        public override void HandlePage(byte[] page)
        {
            base.HandlePage(page);

            // Bytes 4–5 and 6–7 are little-endian 16-bit values. The rpm is computed even for
            // pages that the base class skipped before the toggle bit was seen.
            var update = page[4] | page[5] << 8;
            var count = page[6] | page[7] << 8;
            var rpm = _rotationData.CalculateRpm(_deviceScheduler.Now, update, count);
            _cadenceHandler(rpm);
        }
    }
}
