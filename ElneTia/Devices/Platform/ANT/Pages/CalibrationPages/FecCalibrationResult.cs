/*
 * Holds a calibration result built from a payload; it records only the offset, the caller's status
 * and the local decode time.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class FecCalibrationResult : IFecCalibrationResult
	{
		public FecCalibrationResult(
			byte[] dataPayload,
			CalibrationStatus status
		)
		{
			// Here byte 6 is the high byte and byte 7 the low one, and the short cast makes the
			// value signed; 0xFF, 0xFE gives -2.
			Offset = (short) ((dataPayload[7]) | (dataPayload[6] << 8));

			Status = status;
			Updated = DateTime.Now;
		}

		public int Offset { get; }

		public DateTime Updated { get; }

		public CalibrationStatus Status { get; }

		public AutoZeroStatus AutoZeroStatus { get; private set; }

		public float Time { get; private set; }

		public float Temperature { get; private set; }
	}
}
