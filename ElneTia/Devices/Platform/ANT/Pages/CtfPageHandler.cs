using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    /// <summary>
    /// Crank torque frequency page 0x20; power needs the device's calibration offset, and without
    /// it only cadence is updated.
    /// </summary>
    public class CtfPageHandler : IPageHandler
    {
        private readonly CrankTorqueFrequencyData _crankTorqueFrequency = new CrankTorqueFrequencyData();

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 0x20;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var powerDevice = device as PowerDevice;

            if (powerDevice == null)
            {
                return;
            }

            //this is not direct power, but instead torque, power has to be calculated later, in this device
            var updateEventCount = dataPayload[1]; //the field that will rollover every 256 messages
            // These fields are big-endian, unlike the little-endian torque page. The inline labels
            // do not match the variable names; go by the order of arguments passed to Update.
            var torqueTimeStamp = (ushort)(dataPayload[3] | dataPayload[2] << 8); //crank revolutions since last calibration/power on
            var crankCount = (ushort)(dataPayload[5] | dataPayload[4] << 8); //an accumulated torque value
            var timeStamp = (ushort)(dataPayload[7] | dataPayload[6] << 8); //time since the last event count, in 1/2048 of a second

            if (powerDevice.Offset.HasValue)
            {
                // Without an offset the calculator state is not updated, so the first update after
                // calibration compares against stale counters.
                _crankTorqueFrequency.Update(updateEventCount, crankCount, timeStamp, torqueTimeStamp, powerDevice.Offset.Value);
            }

            if (powerDevice.Offset.HasValue && _crankTorqueFrequency.Power.HasValue)
            {
                powerDevice.UpdatePower(_crankTorqueFrequency.Power);
            }

            // Cadence is sent even without an offset and then comes from the calculator's last
            // state.
            powerDevice.UpdateCadence(_crankTorqueFrequency.Cadence);
        }
    }
}
