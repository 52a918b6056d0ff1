/*
 * Decodes combined speed-and-cadence pages, which have no background pages. Cadence and wheel data
 * are each tracked by their own RotationData. Cadence rpm is forwarded directly, while wheel rpm
 * is converted to speed using the current wheel circumference.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class SpeedAndCadenceDevicePageHandler
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly Func<double> _wheelCircumference;
        private readonly Action<int?> _cadenceHandler;
        private readonly Action<double?> _speedHandler;
        private RotationData _speedData = new RotationData();
        private RotationData _cadenceData = new RotationData();

        public SpeedAndCadenceDevicePageHandler(IDeviceScheduler deviceScheduler, Func<double> wheelCircumference,
            Action<int?> cadenceHandler, Action<double?> speedHandler)
        {
            _deviceScheduler = deviceScheduler;
            _wheelCircumference = wheelCircumference;
            _cadenceHandler = cadenceHandler;
            _speedHandler = speedHandler;
        }

        public void HandlePage(byte[] dataPayload)
        {
            // Bytes 0–3 hold cadence time and count, and bytes 4–7 hold wheel time and count. Each
            // is a little-endian 16-bit value.
            var cadenceUpdate = dataPayload[0] | dataPayload[1] << 8;
            var cadenceCount = dataPayload[2] | dataPayload[3] << 8;
            var speedUpdate = dataPayload[4] | dataPayload[5] << 8;
            var speedCount = dataPayload[6] | dataPayload[7] << 8;

            var cadence = _cadenceData.CalculateRpm(_deviceScheduler.Now, cadenceUpdate, cadenceCount);
            _cadenceHandler(cadence);

            var speedRpm = _speedData.CalculateRpm(_deviceScheduler.Now, speedUpdate, speedCount);
            // When the wheel tracker has no rate, as on the first page or after a long gap, null
            // is sent instead of a speed. The circumference is read on every page that has a rate,
            // so a change takes effect at once.
            if (speedRpm != null)
            {
                _speedHandler.Invoke(speedRpm.Value.CalculateSpeed(_wheelCircumference()));
            }
            else
            {
                _speedHandler.Invoke(null);
            }
        }
    }
}
