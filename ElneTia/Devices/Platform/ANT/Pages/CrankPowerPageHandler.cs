using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class CrankPowerPageHandler : IPageHandler
    {
        /// <summary>
        /// One calculator per handler instance, so each power device needs its own handler or their
        /// counters will mix.
        /// </summary>
        private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();

        public bool IsCadenceValid { get; internal set; }
        public bool IsPedalPowerValid { get; internal set; }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 0x12;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var powerDevice = device as PowerDevice;

            if (powerDevice == null)
            {
                return;
            }

            //byte 0 is message id
            var eventCount = dataPayload[1];  //the field that will rollover every 256 messages
            var sensorStatus = dataPayload[3]; //not acually a sensor status, but a self-calibration flag and the current time window (how often garmin updates)

            // Little-endian: byte 4 is the low byte.
            var period = (ushort)(dataPayload[4] | dataPayload[5] << 8); //bytes 4 and 5 can be considered a clock that counts up as time passes, in 1/2048 of a second, representing the time relative to the last event change
            var accumulatedTorque = (ushort)(dataPayload[6] | dataPayload[7] << 8); //accumulated torque, which doesn't rollover discretely

            // The calculator is updated on every page, even a repeat, so that its previous values
            // track the latest page.
            _torquePowerDataCalculator.Update(eventCount, period, accumulatedTorque);

            powerDevice.UpdateCadence(_torquePowerDataCalculator.Rpm);
            powerDevice.UpdatePower(_torquePowerDataCalculator.Power);
        }
    }
}
