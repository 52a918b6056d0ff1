/*
 * Row for a member's workout record, with an optional link to a Workout, FTP values, power and
 * stress results, deletion and sync flags, and an outdoor section. Id is generated on first read
 * when blank, DateTime is normalized to UTC when set, and CalculateActualDuration chooses between
 * the outdoor duration and the tick count.
 */
using System;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class WorkoutRecord : IEntity<string>, IUpdatable, ICreatable, IDeletable, ISynchronizable, IWorkoutRecord
    {
        /// <summary>
        /// Always holds a value of Utc kind, because the DateTime setter normalizes every value it
        /// is given.
        /// </summary>
        private DateTime _dateTime;

        /// <summary>
        /// Backing field for Id; it stays empty until the first read or an explicit set.
        /// </summary>
        private string id;

        #region properties

        [PrimaryKey]
        public virtual string Id
        {
            // A null or blank id is replaced by a new GUID string on first read and kept, so later
            // reads return the same value. Setting it blank again causes another GUID to be
            // generated on the next read.
            get
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    id = Guid.NewGuid().ToString();
                }

                return id;
            }

            set
            {
                id = value;
            }
        }

        [Indexed(Name = "idx_WorkoutRecord_MemberId", Order = 0)]
        public int MemberId { get; set; }

        public int? WorkoutId { get; set; }

        #region ICreatable members

        public DateTime DateTime
        {
            get => _dateTime;
            // Utc values are stored unchanged, and Local values are converted. For example, 10:00
            // Local at UTC+2 becomes 08:00 Utc. Unspecified values are relabeled as Utc without
            // shifting the clock, so 10:00 stays 10:00.
            set
            {
                switch (value.Kind)
                {
                    case DateTimeKind.Utc: _dateTime = value; break;
                    case DateTimeKind.Local: _dateTime = TimeZoneInfo.ConvertTime(value, TimeZoneInfo.Utc); break;
                    default: _dateTime = DateTime.SpecifyKind(value, DateTimeKind.Utc); break;
                }
            }
        }

        #endregion ICreatable members

        #region IUpdatable members

        public string VersionApp { get; set; }

        public string VersionOs { get; set; }

        #endregion IUpdatable members

        public ClientSupportLevel ClientSupportLevel { get; set; }

        public int Ftp { get; set; }

        public int OriginalFtp { get; set; }

        /// <summary>
        /// Another name for Ftp; it has no separate storage.
        /// </summary>
        public int CurrentFtp => Ftp;

        /// <summary>
        /// Builds a new FtpPolicy on each call from OriginalFtp and the current Ftp.
        /// </summary>
        public FtpPolicy FtpFor()
        {
            return new FtpPolicy(OriginalFtp, CurrentFtp);
        }

        public double? IntensityFactor { get; set; }

        #region IDeletable members

        public bool IsDeleted { get; set; }

        #endregion IDeletable members

        public bool IsFavorite { get; set; }

        #region ICreatable members

        public bool IsNew { get; set; }

        #endregion ICreatable members

        /// <summary>
        /// KiloJoules!
        /// </summary>
        public double? Kj { get; set; }

        public int? NormalizedPower { get; set; }

        public int? AveragePower { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Client-side state of the record.
        /// </summary>
        public WorkoutRecordClientState State { get; set; }

        #region IUpdatable members

        public DateTime Updated { get; set; }
        #endregion IUpdatable members

        #region ISynchronizable members

        public SynchronizationState SynchronizationState { get; set; }

        #endregion ISynchronizable members

        public int TotalTicks { get; set; }

        public double? Tss { get; set; }

        public string PowerSource { get; set; }

        #region Outdoor

        /// <summary>
        /// The fields from here down to WeightKg form the outdoor section; units are in the doc
        /// comments.
        /// </summary>
        public bool IsOutside { get; set; }

        public string OutsideWorkoutName { get; set; }

        public TimeSpan? OutsideActiveDuration { get; set; }

        /// <summary>
        /// In KM
        /// </summary>
        public double? Distance { get; set; }

        /// <summary>
        /// In KM/H
        /// </summary>
        public double? OutsideSpeedAvg { get; set; }

        /// <summary>
        /// In KM/H
        /// </summary>
        public double? OutsideSpeedMax { get; set; }

        /// <summary>
        /// In Meters
        /// </summary>
        public double? OutsideElevationGain { get; set; }

        public double WeightKg { get; set; }

        #endregion

        public bool HasPathCoordinates { get; set; }
        #endregion properties

        #region methods

        /// <summary>
        /// Prefers OutsideActiveDuration when it is set; otherwise it treats TotalTicks as seconds.
        /// For example, a null outdoor duration with 3600 ticks gives one hour, while a 45-minute
        /// outdoor duration gives 45 minutes whatever the ticks are.
        /// </summary>
        public TimeSpan CalculateActualDuration()
        {
            return OutsideActiveDuration ?? TimeSpan.FromSeconds(TotalTicks);
        }

        #endregion methods
    }
}
