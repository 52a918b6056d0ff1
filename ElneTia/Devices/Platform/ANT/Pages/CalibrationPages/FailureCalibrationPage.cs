/*
 * Handles calibration id 0xAF by passing the payload to a power device as a failed zero
 * calibration result; for any other device type the null-conditional call does nothing.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
    public class FailureCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return 0xAF == calibrationId;
        }

        public void Handle(byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            (device as PowerDevice)?.DoCalibrationFailure(new ZeroCalibrationResult(dataPayload, CalibrationStatus.Failure));
        }
    }
}
