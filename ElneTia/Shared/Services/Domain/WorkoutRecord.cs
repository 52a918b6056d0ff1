/*
 * Represents one recorded ride with its summary metrics, lifecycle and sync flags, and
 * outdoor-ride details, and implements several entity marker interfaces at once. Its id is created
 * as a GUID string the first time it is read while blank.
 */
using System;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Shared.Services.Domain
{
	public class WorkoutRecord : IEntity<string>, IEntity, IUpdatable, ICreatable, IDeletable, ISynchronizable, IWorkoutRecord
	{
		private string id;

		public virtual string Id
		{
			get
			{
				// Null, empty and whitespace ids are all replaced on read, so the first read of Id
				// on a fresh record fixes its value. If null is assigned later, the next read
				// generates a different GUID.
				if (string.IsNullOrWhiteSpace(id))
				{
					id = Guid.NewGuid().ToString();
				}
				return id;
			}
			set => id = value;
		}

		public int MemberId { get; set; }
		public int? WorkoutId { get; set; }

		public ClientSupportLevel ClientSupportLevel { get; set; }

		public DateTime DateTime { get; set; }
		public int Ftp { get; set; }
		public int OriginalFtp { get; set; }
		/// <summary>
		/// Read-only alias of Ftp; setting Ftp changes CurrentFtp too.
		/// </summary>
		public int CurrentFtp => Ftp;

		/// <summary>
		/// Builds a new FtpPolicy on each call from OriginalFtp and CurrentFtp; for example,
		/// OriginalFtp 250 and Ftp 260 give FtpPolicy(250, 260).
		/// </summary>
		public FtpPolicy FtpFor()
		{
			return new FtpPolicy(OriginalFtp, CurrentFtp);
		}

		public double? IntensityFactor { get; set; }
		public bool IsDeleted { get; set; }
		public bool IsFavorite { get; set; }
		public bool IsNew { get; set; }
		public double? Kj { get; set; }
		public int? NormalizedPower { get; set; }
		public int? AveragePower { get; set; }
		public string Notes { get; set; }
		public WorkoutRecordClientState State { get; set; }
		public DateTime Updated { get; set; }
		public SynchronizationState SynchronizationState { get; set; }
		public int TotalTicks { get; set; }
		public double? Tss { get; set; }
		public string VersionApp { get; set; }
		public string VersionOs { get; set; }
		public double WeightKg { get; set; }

		public string PowerSource { get; set; }

		public bool IsOutside { get; set; }
		public string OutsideWorkoutName { get; set; }
		public TimeSpan? OutsideActiveDuration { get; set; }
		public double? Distance { get; set; }
		public double? OutsideSpeedAvg { get; set; }
		public double? OutsideSpeedMax { get; set; }
		public double? OutsideElevationGain { get; set; }
		public bool HasPathCoordinates { get; set; }
	}
}
