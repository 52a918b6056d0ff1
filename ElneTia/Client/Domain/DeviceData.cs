/*
 * A value-type snapshot of one device reading: id, timing, change type and state, signal and
 * battery levels, optional power, cadence, speed and heart rate values, and an optional trainer
 * mode with its value.
 */
namespace ElneTia.Client.Domain
{
	using System;
	using ElneTia.Devices.Client.Interfaces;
	using ElneTia.Shared.Services.Interfaces.Enums;

	public struct DeviceData
	{
		public string Id { get; set; }

		public TimeSpan Time { get; set; }

		public TimeSpan RideTime { get; set; }

		public DeviceChangeType ChangeType { get; set; }

		public DeviceState State { get; set; }

		public int? Rssi { get; set; }

		public double? Battery { get; set; }

		public int? Power { get; set; }

		public int? Cadence { get; set; }

		public double? Speed { get; set; }

		public int? HeartRate { get; set; }

		public TrainerMode? TrainerMode { get; set; }

		public double? TrainerModeValue { get; set; }

		/// <summary>
		/// Builds a new instance with each of the thirteen properties assigned from this one. For a
		/// struct, this gives the same result as plain assignment.
		/// </summary>
		public DeviceData Copy()
		{
			return new DeviceData
			{
				Id = Id,
				Time = Time,
				RideTime = RideTime,
				ChangeType = ChangeType,
				State = State,
				Rssi = Rssi,
				Battery = Battery,
				Power = Power,
				Cadence = Cadence,
				Speed = Speed,
				HeartRate = HeartRate,
				TrainerMode = TrainerMode,
				TrainerModeValue = TrainerModeValue
			};
		}
	}
}
