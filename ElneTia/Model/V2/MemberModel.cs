/*
 * Data-only member profile with identity, display settings, training figures and timestamps.
 */
using System;
using System.ComponentModel;

namespace ElneTia.Model.V2
{
	public class MemberModel
	{
		public int Id { get; set; }

		public string AvatarUrl { get; set; }

		public string Email { get; set; }

		public string FirstName { get; set; }

		/// <summary>
		/// DefaultValue is metadata only: the property still starts at 0 unless a serializer
		/// setting, such as Json.NET default-value handling, applies 200.
		/// </summary>
		[DefaultValue(200)]
		public int Ftp { get; set; }

		public bool IsCadenceTriggeringPermitted { get; set; }

		public bool IsMale { get; set; }

		public bool IsMetric { get; set; }

		public bool IsPrivate { get; set; }

		public bool IsSoundMuted { get; set; }

		public bool IsWorkoutTextSoundMuted { get; set; }

		public bool IsWorkoutTextHidden { get; set; }

		public string LastName { get; set; }

		public DateTime LastUpdate { get; set; }

		/// <summary>
		/// LastAppContact and TrainerId are nullable and may be absent, whereas LastUpdate always
		/// has a value.
		/// </summary>
		public DateTime? LastAppContact { set; get; }

		public int PowerSmoothingPeriod { get; set; }

		public string Roles { get; set; }

		public string TimeZoneInfo { get; set; }

		public int TrainingTypeId { get; set; }

		public int? TrainerId { get; set; }

		public string Username { get; set; }

		public double WeightKg { get; set; }

		public int WheelCircumference { get; set; }
	}
}
