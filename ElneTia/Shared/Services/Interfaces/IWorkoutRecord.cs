/*
 * Declares the contract of a recorded ride that WorkoutRecord fulfils: identity, member and
 * optional workout link, FTP values, summary metrics, lifecycle and sync state, app and OS
 * versions, and outdoor-ride details.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Shared.Services.Interfaces
{
	public interface IWorkoutRecord
	{
		/// <summary>
		/// WorkoutRecord fills this string with a new GUID when it is read while blank.
		/// </summary>
		string Id { get; set; }

		int MemberId { get; set; }

		int? WorkoutId { get; set; }

		ClientSupportLevel ClientSupportLevel { get; set; }

		System.DateTime DateTime { get; set; }

		int Ftp { get; set; }

		int OriginalFtp { get; set; }

		/// <summary>
		/// Has only a getter; in WorkoutRecord it returns Ftp.
		/// </summary>
		int CurrentFtp { get; }

		double? IntensityFactor { get; set; }

		bool IsDeleted { get; set; }

		bool IsFavorite { get; set; }

		bool IsNew { get; set; }

		double? Kj { get; set; }

		int? NormalizedPower { get; set; }

		int? AveragePower { get; set; }

		string Notes { get; set; }

		WorkoutRecordClientState State { get; set; }

		System.DateTime Updated { get; set; }

		SynchronizationState SynchronizationState { get; set; }

		int TotalTicks { get; set; }

		double? Tss { get; set; }

		string VersionApp { get; set; }

		string VersionOs { get; set; }

		double WeightKg { get; set; }

		string PowerSource { get; set; }

		bool IsOutside { get; set; }

		string OutsideWorkoutName { get; set; }

		System.TimeSpan? OutsideActiveDuration { get; set; }

		double? Distance { get; set; }

		double? OutsideSpeedAvg { get; set; }

		double? OutsideSpeedMax { get; set; }

		double? OutsideElevationGain { get; set; }

		bool HasPathCoordinates { get; set; }

		/// <summary>
		/// WorkoutRecord builds this policy from OriginalFtp and CurrentFtp on each call.
		/// </summary>
		FtpPolicy FtpFor();
	}
}
