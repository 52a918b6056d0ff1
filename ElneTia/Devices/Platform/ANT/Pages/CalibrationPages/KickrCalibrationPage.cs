/*
 * Handles calibration id 0xF0 by passing the payload to a KickrDevice as a successful result; the
 * null-conditional call skips any other device type.
 */
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class KickrCalibrationPage : ICalibrationPage
	{
		public bool CanHandle(byte calibrationId)
		{
			return 0xF0 == calibrationId;
		}

		public void Handle(byte[] dataPayload, AbstractAntNonAndroidDevice device)
		{
			var kickrDevice = device as KickrDevice;

			kickrDevice?.DoCalibrationSuccess(new KickrCalibrationResult(dataPayload, Client.Interfaces.Devices.CalibrationStatus.Success));
		}
	}
}
