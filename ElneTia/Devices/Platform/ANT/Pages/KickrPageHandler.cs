/*
 * Converts wheel torque pages (0x11) into power and speed for a KickrDevice, and forwards one kind
 * of response page to its calibration handling. Counters from each wheel torque page are diffed,
 * with wrap-around, against those kept from the previous page, so one instance must follow one
 * device's page stream in order. Angular velocity and torque are kept in fixed-point units (×256
 * and ×32) and combined in integer arithmetic. Twelve consecutive pages without a new event zero
 * speed and power.
 */
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class KickrPageHandler : IPageHandler
    {
        private const byte PageCalibration = 1;
        private const byte PagePower = 0x10;
        private const byte PageWheelTorque = 0x11;
        /// <summary>
        /// π × 256 ≈ 804.2, rounded, so angular velocity carries 8 fractional bits.
        /// </summary>
        private const short Pi256 = 804;
        /// <summary>
        /// Number of consecutive pages without a new event before speed and power are forced to
        /// zero.
        /// </summary>
        private const int MaxEventCount = 12;
        private const byte AntResponse = 0xF0;

        private int? _averagePower256;

        private byte _wheelTorqueEventCount;
        private byte _wheelTicks;
        private int _acumWheelPeriod2048;
        private int _acumTorque32;

        private long _prevTorqueEventCount = 0;
        private long _prevTicks = 0;
        private long _prevPeriod2048 = 0;
        private long _prevTorque32 = 0;
        private int _noEventCount;
        private long _angularVelocity256 = 0;
        private int _wheelCircMm = 0;
        private long _averageTorque32 = 0;


        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return (pageNumber == PageCalibration || pageNumber == PagePower || pageNumber == PageWheelTorque || pageNumber == AntResponse);
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var kickrDevice = device as KickrDevice;

            switch (dataPayload[0])
            {
                case PageWheelTorque:
                    HandleWheelTorquePage(dataPayload, kickrDevice);
                    break;
                case AntResponse:
                    HandleAntResponsePage(dataPayload, kickrDevice);
                    break;
            }
        }

        private void HandleAntResponsePage(byte[] dataPayload, KickrDevice device)
        {
            // Only a response whose second byte is 0x5A is forwarded; any other response is
            // dropped.
            if (dataPayload[1] == 0x5A)
            {
                device.DoCalibrationRequestResponse(dataPayload);
            }
        }

        private void HandleWheelTorquePage(byte[] dataPayload, KickrDevice device)
        {
            _wheelTorqueEventCount = dataPayload[1];
            _wheelTicks = dataPayload[2];
            // Little-endian 16-bit accumulated period and torque from bytes 4-5 and 6-7; byte 3 is
            // not read.
            _acumWheelPeriod2048 = (dataPayload[4] | (dataPayload[5] << 8));
            _acumTorque32 = (dataPayload[6] | (dataPayload[7] << 8));

            var deltaEventCount = GetDifference(_wheelTorqueEventCount, _prevTorqueEventCount, byte.MaxValue);
            var deltaTicks = GetDifference(_wheelTicks, _prevTicks, byte.MaxValue);
            var deltaPeriod2048 = GetDifference(_acumWheelPeriod2048, _prevPeriod2048, ushort.MaxValue);
            var deltaTorque32 = GetDifference(_acumTorque32, _prevTorque32, ushort.MaxValue);

            _prevTorqueEventCount = _wheelTorqueEventCount;
            _prevTicks = _wheelTicks;
            _prevPeriod2048 = _acumWheelPeriod2048;
            _prevTorque32 = _acumTorque32;

            //1000ths meters / second
            double? calculatedSpeed = 0;

            if (deltaEventCount > 0)
            {
                _noEventCount = 0;

                if (deltaPeriod2048 > 0)
                {
                    // Integer maths, with 7373 ≈ 3.6 × 2048: 2200 mm, 1 event and 2048 period
                    // units give 7373 × 2200 / 2048 = 7920, and the division by 1000 below gives
                    // 7.92.
                    calculatedSpeed = (7373 * _wheelCircMm) * deltaEventCount / deltaPeriod2048;
                    // Radians per second times 256, computed as events × 2π × 256 / (period /
                    // 2048); 1 event over 2048 gives 804 × 4096 / 2048 = 1608, about 6.28 rad/s.
                    _angularVelocity256 = (deltaEventCount * Pi256 * 4096) / deltaPeriod2048;
                }
                else
                {
                    calculatedSpeed = 0;
                    _angularVelocity256 = 0;
                }

                // Torque per event in 1/32 units; for example, 320 over 1 event is 10.
                _averageTorque32 = deltaTorque32 / deltaEventCount;

                // Example: 320 × 1608 / 32 = 16080, and dividing by 256 below yields 62 W after
                // truncation.
                _averagePower256 = (int)(_averageTorque32 * _angularVelocity256 / 32);


                // This is set after the speed calculation above, so that calculation uses the
                // value held before this line, which is 0 on the first page.
                _wheelCircMm = 2200;

                var calculatedPower = (int?)(_averagePower256 / 256);
                calculatedSpeed = calculatedSpeed / 1000;

                device.UpdatePower(calculatedPower);
                device.UpdateSpeed(calculatedSpeed);
            }
            else
            {
                // The counter keeps growing while no event arrives, so zeros are re-sent on every
                // further idle page.
                ++_noEventCount;

                if (_noEventCount >= MaxEventCount)
                {
                    calculatedSpeed = 0;
                    _angularVelocity256 = 0;

                    device.UpdateSpeed(calculatedSpeed);
                    device.UpdatePower(0);
                }
            }
        }

        /// <summary>
        /// Wrap-aware difference: with maxVal 255, previous 250 and current 3 give 3 - 250 + 256 =
        /// 9; for the 16-bit fields the wrap adds 65536.
        /// </summary>
        private static long GetDifference(long currentVal, long previousVal, int maxVal)
        {
            var delta = currentVal - previousVal;

            if (previousVal > currentVal)
            {
                delta = maxVal + delta + 1;
            }

            return delta;
        }
    }
}
