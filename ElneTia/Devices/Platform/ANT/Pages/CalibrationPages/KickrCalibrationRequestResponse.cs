/*
 * Decodes a calibration response payload into time, temperature and offset. Status starts as
 * Success and is lowered afterward only for an all-zero payload.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class KickrCalibrationRequestResponse : IKickrCalibrationResult
	{
		public KickrCalibrationRequestResponse(byte[] dataPayload)
		{
			Status = CalibrationStatus.Success;
			// Bytes 2-3 hold little-endian milliseconds, converted to seconds; a raw 1500 gives
			// 1.5.
			Time = (dataPayload[2] | dataPayload[3] << 8) / 1000f;
			// Hundredths of a degree offset by 300: a raw 32500 gives 325 - 300 = 25.
			Temperature = (dataPayload[4] | dataPayload[5] << 8) / 100f - 300f;
			Offset = (dataPayload[6]) | (dataPayload[7] << 8);
			Updated = DateTime.Now;

			// An all-zero result, whose temperature converts to -300, is treated as failure.
			if (Time == 0 && Temperature == -300f && Offset == 0)
				Status = CalibrationStatus.Failure;
		}

		public int Offset { get; private set; }

		public DateTime Updated { get; private set; }

		public CalibrationStatus Status { get; private set; }

		public float Time { get; private set; }

		public float Temperature { get; private set; }
		
		public override string ToString()
		{
			return $"Offset: {Offset}, Updated: {Updated}, Status: {Status}, Time: {Time}, Temperature: {Temperature}";
		}
	}
}
