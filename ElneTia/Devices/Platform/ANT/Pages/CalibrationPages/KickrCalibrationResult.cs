/*
 * Holds a calibration result decoded from a payload together with the caller's status and the
 * local decode time.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class KickrCalibrationResult : IKickrCalibrationResult
	{
		public KickrCalibrationResult(
			byte[] dataPayload,
			CalibrationStatus status)
		{
			// These fields sit two bytes earlier than in KickrCalibrationRequestResponse, starting
			// at byte 0 with the same little-endian scaling.
			Time = (dataPayload[0] | dataPayload[1] << 8) / 1000f;
			Temperature = (dataPayload[2] | dataPayload[3] << 8) / 100f - 300f;
			Offset = (dataPayload[4] | dataPayload[5] << 8);

			Status = status;
			Updated = DateTime.Now;
		}

		public int Offset { get; private set; }

		public DateTime Updated { get; private set; }

		public CalibrationStatus Status { get; private set; }
		
		public float Time { get; private set; }

		public float Temperature { get; private set; }
	}
}
