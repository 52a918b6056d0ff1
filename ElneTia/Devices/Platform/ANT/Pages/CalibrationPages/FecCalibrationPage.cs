/*
 * Handles calibration id 0x14 by passing the payload to an FecDevice as a successful result; the
 * null-conditional call skips any other device type.
 */
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class FecCalibrationPage : ICalibrationPage
	{
		public bool CanHandle(byte calibrationId)
		{
			return 0x14 == calibrationId;
		}

		public void Handle(byte[] dataPayload, AbstractAntNonAndroidDevice device)
		{
			var fecDevice = device as FecDevice;

			fecDevice?.DoCalibrationSuccess(new FecCalibrationResult(dataPayload, Client.Interfaces.Devices.CalibrationStatus.Success));
		}
	}
}
