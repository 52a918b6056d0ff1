/*
 * Decodes a calibration status payload into a spin-down flag, temperature and speed conditions,
 * temperature, speed and time, stamped with the local decode time. Each two-bit condition field
 * maps straight onto its nested enum, where 0 is NotApplicable and 3 is TooHigh. The values are
 * read only in the constructor and are never re-derived later.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Platform.ANT.Pages.CalibrationPages
{
	public class KickrCalibrationStatus : IKickrCalibrationResult
	{
		public KickrCalibrationStatus(byte[] dataPayload)
		{
			// The masked bit is shifted down, so a set bit gives
			// SpindownPending.
			KickrSpindowStatus = (KickrSpindownCalibrationStatusType)((dataPayload[1] & 64) >> 6);
			// Bits 4-5 of byte 2 select the temperature condition; a byte of 0x20 gives 2, which
			// is Okay.
			TemperatureCondition = (KickrTemperatureCondition)((dataPayload[2] & 48) >> 4);
			// Bits 6-7 of the same byte select the speed condition; 0x80 gives 2, which is Okay.
			SpeedCondition = (KickrSpeedCondition)((dataPayload[2] & 192) >> 6);
			// Half-degree steps offset by -25: a raw 100 gives 50 - 25 = 25.
			Temperature = (float)(dataPayload[3] * 0.5 - 25.0);
			// A raw 5000 mm/s is 5 m/s, then 5 * 3600 / 1000 = 18 km/h.
			Speed = (dataPayload[4] | dataPayload[5] << 8) / 1000f * 60f * 60f / 1000f; // millimeters per second => kilometers per hour
			// Time is the raw little-endian count from bytes 6-7, with no scaling.
			Time = (dataPayload[6] | dataPayload[7] << 8);
			Updated = DateTime.Now;
		}

		public KickrSpeedCondition SpeedCondition { get; set; }

		public KickrTemperatureCondition TemperatureCondition { get; set; }

		public float Speed { get; set; }

		public KickrSpindownCalibrationStatusType KickrSpindowStatus { get; set; }

		public int Offset { get; private set; }

		public DateTime Updated { get; private set; }

		public CalibrationStatus Status { get; private set; }

		public float Time { get; private set; }

		public float Temperature { get; private set; }

		public enum KickrSpeedCondition
		{
			NotApplicable = 0,
			TooLow = 1,
			Okay = 2,
			TooHigh = 3,
		}

		public enum KickrSpindownCalibrationStatusType
		{
			SpindownNotRequested = 0,
			SpindownPending = 1,
		}

		public enum KickrTemperatureCondition
		{
			NotApplicable = 0,
			TooLow = 1,
			Okay = 2,
			TooHigh = 3,
		}
	
		public override string ToString()
		{
			return $"SpeedCondition: {SpeedCondition}, TemperatureCondition: {TemperatureCondition}, Speed: {Speed}, KickrSpindowStatus: {KickrSpindowStatus}, Offset: {Offset}, Updated: {Updated}, Status: {Status}, Time: {Time}, Temperature: {Temperature}";
		}
	}
}
