/*
 * Holds the outcome of a spindown calibration: time, optional temperature and offset, status and a
 * timestamp. Both constructors default the status to Success and the timestamp to the local
 * current time, and the parameterized constructor always fills Temperature and Offset.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client
{
	public class SpindownResult : ISpindownResult, ICalibrationResult<CalibrationStatus>, ICalibrationResult
	{
		public float Time { get; set; }

		public float? Temperature { get; set; }

		public int? Offset { get; set; }

		public DateTime Updated { get; set; }

		public CalibrationStatus Status { get; set; }

		public SpindownResult()
		{
			Status = CalibrationStatus.Success;
			Updated = DateTime.Now;
		}

		public SpindownResult(float time, float temperature, ushort offset, CalibrationStatus status = CalibrationStatus.Success, DateTime? updated = null)
		{
			Time = time;
			Temperature = temperature;
			Offset = offset;
			Updated = updated ?? DateTime.Now;
			Status = status;
		}
	}
}
