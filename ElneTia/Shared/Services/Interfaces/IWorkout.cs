/*
 * Describes a workout definition: its identity, owning member, intensity metrics, category flags,
 * video links and total length in ticks. Most members are settable, but IsRampTest and
 * HasPrescribedValues are read-only here.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Shared.Services.Interfaces
{
	public interface IWorkout
	{
		int Id { get; set; }

		int MemberId { get; set; }

		float AverageFtpPercent { get; set; }

		ClientSupportLevel ClientSupportLevel { get; set; }

		DateTime Created { get; set; }

		string Description { get; set; }

		/// <summary>
		/// FtpMultiplier is nullable, unlike IntensityFactor and Tss in this interface.
		/// </summary>
		double? FtpMultiplier { get; set; }

		string Goals { get; set; }

		bool HasText { get; set; }

		bool HasVideo { get; set; }

		double IntensityFactor { get; set; }

		bool IsActive { get; set; }

		bool IsAnaerobic { get; set; }

		bool IsEndurance { get; set; }

		bool IsRampTest { get; }

		bool HasPrescribedValues { get; }

		bool IsSprint { get; set; }

		bool IsSweetSpot { get; set; }

		bool IsTempo { get; set; }

		bool IsThreshold { get; set; }

		bool IsVO2Max { get; set; }

		string Name { get; set; }

		int TotalTicks { get; set; }

		double Tss { get; set; }

		int Type { get; set; }

		DateTime Updated { get; set; }

		int VideoPublisherId { get; set; }

		string VideoInstructionLink { get; set; }

		string VideoPreviewLink { get; set; }

		/// <summary>
		/// Returns the zone names as a mutable List of strings.
		/// </summary>
		List<string> GetZones();
	}
}
