/*
 * A persisted device record for a member, with reported and custom names, an external device id,
 * network and sensor types, pairing state, last connection time and a cadence-only flag.
 */
namespace ElneTia.Client.Domain
{
	using System;
	using SQLite;
	using ElneTia.Devices.Client.Interfaces.Enum;
	using ElneTia.Interfaces;
	using ElneTia.Interfaces.Attributes;
	using PreserveAttribute = ElneTia.Interfaces.Attributes.PreserveAttribute;
	using ElneTia.Shared.Services.Interfaces.Enums;

	[Preserve(AllMembers = true)]
	public class Device : IEntity<int>
	{
		/// <summary>
		/// SQLite assigns Id on insert, so a new instance keeps 0 until it is stored.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public int MemberId { get; set; }

		public string ReportedName { get; set; }

		public string CustomName { get; set; }

		public string DeviceId { get; set; }

		public NetworkType NetworkType { get; set; }

		public SensorType SensorType { get; set; }

		public bool Paired { get; set; }

		public DateTime LastConnected { get; set; }

		public bool OnlyOutputCadence { get; set; }

		/// <summary>
		/// Renders every property on one line, which includes both names and the external DeviceId.
		/// </summary>
		public override string ToString()
		{
			return $"Id: {Id}, MemberId:{MemberId}, ReportedName: {ReportedName}, CustomName: {CustomName}, DeviceId: {DeviceId}, NetworkType: {NetworkType}, SensorType: {SensorType}, Paired: {Paired}, LastConnected: {LastConnected}, OnlyOutputCadence {OnlyOutputCadence}";
		}
	}
}
