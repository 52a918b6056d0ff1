/*
 * Calibration handler chosen by calibration ID that processes a payload for a device.
 */
namespace ElneTia.Devices.Platform.ANT
{
    public interface ICalibrationPage
    {
        bool CanHandle(byte calibrationId);
        void Handle(byte[] dataPayload, AbstractAntNonAndroidDevice device);
    }
}
