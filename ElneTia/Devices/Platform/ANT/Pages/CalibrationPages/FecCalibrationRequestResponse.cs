/*
 * Decodes a calibration response payload into status, temperature, offset and time. The
 * constructor does all the parsing in one pass and stamps the local time of decoding. The nested
 * enums name the two single status bits it reads.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class FecCalibrationRequestResponse : IFecCalibrationResult
	{
		public FecCalibrationRequestResponse(byte[] dataPayload)
		{
			// Bit 6 of byte 1 holds the spin-down result and bit 7 the zero-offset result; each
			// shift leaves 0 or 1, which matches the nested enum values.
			FecSpindowStatus = (FecSpindownCalibrationResponseType) ((dataPayload[1] & (1 << 6)) >> 6);
			FecZeroOffsetStatus = (FecZeroOffsetCalibrationResponseType) ((dataPayload[1] & (1 << 7)) >> 7);

			// Either bit set counts as overall success; the status is Failure only when both bits
			// are 0.
			if (FecSpindowStatus == FecSpindownCalibrationResponseType.SpindownSuccess ||
			    FecZeroOffsetStatus == FecZeroOffsetCalibrationResponseType.ZeroOffsetSuccess)
				Status = CalibrationStatus.Success;
			else
				Status = CalibrationStatus.Failure;

			// The temperature counts half-degree steps above 25, so a raw 30 gives 30 * 0.5 + 25 =
			// 40.
			Temperature = (float) (dataPayload[3] * 0.5f + 25);

			// The offset is read as a little-endian unsigned 16-bit value, so it stays in 0..65535
			// and is never negative.
			Offset = (dataPayload[4]) | (dataPayload[5] << 8);

			// Bytes 6-7 hold a little-endian count in tenths; a raw 100 gives 10.0.
			Time = (dataPayload[6] | dataPayload[7] << 8) / 10f;

			Updated = DateTime.Now;
		}

		public FecZeroOffsetCalibrationResponseType FecZeroOffsetStatus { get; set; }

		public FecSpindownCalibrationResponseType FecSpindowStatus { get; set; }

		public int Offset { get; private set; }

		public DateTime Updated { get; private set; }

		public CalibrationStatus Status { get; private set; }

		public AutoZeroStatus AutoZeroStatus { get; private set; }
		
		public float Time { get; private set; }

		public float Temperature { get; private set; }

		public override string ToString()
		{
			return $"FecZeroOffsetStatus: {FecZeroOffsetStatus}, FecSpindowStatus: {FecSpindowStatus}, Offset: {Offset}, Updated: {Updated}, Status: {Status}, AutoZeroStatus: {AutoZeroStatus}, Time: {Time}, Temperature: {Temperature}";
		}

		public enum FecSpindownCalibrationResponseType
		{
			SpindownFailed = 0,
			SpindownSuccess = 1,
		}

		public enum FecZeroOffsetCalibrationResponseType
		{
			ZeroOffsetFailed = 0,
			ZeroOffsetSuccess = 1,
		}
	}
}
