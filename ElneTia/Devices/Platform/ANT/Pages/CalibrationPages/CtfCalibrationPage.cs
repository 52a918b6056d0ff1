/*
 * Handles calibration id 0x10 for power devices. A success result is reported only when byte 2 of
 * the payload is 0x01; any other value, or any device that isn't a PowerDevice, produces no report
 * at all.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
    public class CtfCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return 0x10 == (int) calibrationId;
        }

        public void Handle(byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var powerDevice = device as PowerDevice;

            if (powerDevice == null) return;

            var calibrationSuccessful = dataPayload[2] == 0x01;

            if (!calibrationSuccessful) return;

            powerDevice.DoCalibrationSuccess(new CtfCalibrationResult(dataPayload, CalibrationStatus.Success));
        }
    }
}
