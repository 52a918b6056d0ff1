/*
 * Data-only workout definition with text fields, a Data string, duration and intensity figures,
 * flags, video links, ordering and tag associations.
 */
using System;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Model.V2
{
	public class WorkoutModel
	{
		public int Id { get; set; }

		public int MemberId { get; set; }

		public string Name { get; set; }

		public string Data { get; set; }

		public string Description { get; set; }

		public string WorkoutAlternateDescription { get; set; }

		public TimeSpan Duration { get; set; }

		public double Tss { get; set; }

		public double IntensityFactor { get; set; }

		/// <summary>
		/// Zones and WorkoutTags are arrays and stay null when they are absent from the input.
		/// </summary>
		public string[] Zones { get; set; }

		public DateTime Created { get; set; }

		public DateTime Updated { get; set; }

		public bool IsFavorite { get; set; }

		public int SortOrder { get; set; }

		public string Goals { get; set; }

		public bool IsActive { get; set; }

		public bool HasText { get; set; }

		public bool HasVideo { get; set; }

		public string VideoInstructionLink { get; set; }

		public string VideoPreviewLink { get; set; }

		public int VideoPublisherId { get; set; }

		/// <summary>
		/// Type is a plain int, while ClientSupportLevel uses the shared enum.
		/// </summary>
		public int Type { get; set; }

		public int GroupId { get; set; }

		/// <summary>
		/// FtpMultiplier is nullable, unlike AverageFtpPercent, which is a float that defaults to
		/// 0.
		/// </summary>
		public double? FtpMultiplier { get; set; }

		public float AverageFtpPercent { get; set; }
        public ClientSupportLevel ClientSupportLevel { get; set; }
		public WorkoutWorkoutTagModel[] WorkoutTags { get; set; }
	}
}
