/*
 * Decodes one 8-byte calibration status payload into a result object: two one-bit request flags,
 * two two-bit condition fields, temperature, speed and a raw time value. The flags also set
 * Status: InProcess while any request is pending, otherwise Failure.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class FecCalibrationStatus : IFecCalibrationResult
	{
		/// <summary>
		/// The payload needs at least 8 bytes; a shorter array throws IndexOutOfRangeException on
		/// indexing.
		/// </summary>
		public FecCalibrationStatus(byte[] dataPayload)
		{
			// Bit 6 of byte 1 is the spindown request and bit 7 is the zero-offset request, each
			// giving 0 or 1.
			FecSpindowStatus = (FecSpindownCalibrationStatusType)((dataPayload[1] & 64) >> 6);
			FecZeroOffsetStatus = (FecZeroOffsetCalibrationStatusType)((dataPayload[1] & 128) >> 7);
			// Bits 4 and 5 of byte 2 give a value from 0 to 3.
			TemperatureCondition = (FecTemperatureCondition)((dataPayload[2] & 48) >> 4);
			// Bits 6 and 7 of byte 2 give a value from 0 to 3.
			SpeedCondition = (FecSpeedCondition)((dataPayload[2] & 192) >> 6);
			// Half-degree steps offset by -25, so 100 gives 25.0 and the range is -25 to 102.5.
			Temperature = (float)(dataPayload[3] * 0.5 - 25.0);
			// For example 10000 mm/s gives 36 km/h.
			Speed = (dataPayload[4] | dataPayload[5] << 8) / 1000f * 60f * 60f / 1000f; // millimeters per second => kilometers per hour
			// Little-endian unsigned 16-bit raw count (0 to 65535), stored without scaling.
			Time = (dataPayload[6] | dataPayload[7] << 8);
			Updated = DateTime.Now;

			// The status stays Failure unless a request is still pending, in which case it becomes
			// InProcess.
			Status = CalibrationStatus.Failure;

			// Either pending flag alone is enough.
			if (FecSpindowStatus == FecSpindownCalibrationStatusType.SpindownPending ||
			    FecZeroOffsetStatus == FecZeroOffsetCalibrationStatusType.ZeroOffsetPending)
				Status = CalibrationStatus.InProcess;
		}

		public FecSpeedCondition SpeedCondition { get; set; }

		public FecTemperatureCondition TemperatureCondition { get; set; }

		public float Speed { get; set; }

		public FecZeroOffsetCalibrationStatusType FecZeroOffsetStatus { get; set; }

		public FecSpindownCalibrationStatusType FecSpindowStatus { get; set; }

		/// <summary>
		/// Offset and AutoZeroStatus are never assigned here, so they keep their default values.
		/// </summary>
		public int Offset { get; private set; }

		public DateTime Updated { get; private set; }

		public CalibrationStatus Status { get; private set; }

		public AutoZeroStatus AutoZeroStatus { get; private set; }
		
		public float Time { get; private set; }

		public float Temperature { get; private set; }

		/// <summary>
		/// The values match the two-bit fields, so every masked result maps to a named member.
		/// </summary>
		public enum FecSpeedCondition
		{
			NotApplicable = 0,
			TooLow = 1,
			Okay = 2,
			TooHigh = 3,
		}

		public enum FecSpindownCalibrationStatusType
		{
			SpindownNotRequested = 0,
			SpindownPending = 1,
		}

		public enum FecTemperatureCondition
		{
			NotApplicable = 0,
			TooLow = 1,
			Okay = 2,
			TooHigh = 3,
		}

		public enum FecZeroOffsetCalibrationStatusType
		{
			ZeroOffsetNotRequested = 0,
			ZeroOffsetPending = 1,
		}

		public override string ToString()
		{
			return $"TemperatureCondition: {TemperatureCondition}, SpeedCondition: {SpeedCondition}, Speed: {Speed}, FecZeroOffsetStatus: {FecZeroOffsetStatus}, FecSpindowStatus: {FecSpindowStatus}, Offset: {Offset}, Updated: {Updated}, Status: {Status}, AutoZeroStatus: {AutoZeroStatus}, Time: {Time}, Temperature: {Temperature}";
		}
	}
}
