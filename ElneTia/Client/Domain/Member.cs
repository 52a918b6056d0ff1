/*
 * Member row stored through sqlite-net, holding profile data, training values and UI preferences.
 * The time zone is stored as a serialized string and exposed as a TimeZoneInfo, which is parsed
 * lazily and cached in a private field. Setting the string drops the cache, so the next read
 * parses it again. Roles are stored as one comma-separated string and split by ParseRoles.
 */
using System;
using System.Linq;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Domain
{
    [Preserve(AllMembers = true)]
    public class Member : IEntity<int>, ISynchronizable, IUpdatable
    {
        /// <summary>
        /// Backing value for the stored TimeZoneInfoSerializedString column.
        /// </summary>
        private string             _timeZoneInfoSerializedString;
        /// <summary>
        /// Parsed zone cache. Null means it has not been parsed yet or was reset by the string
        /// setter.
        /// </summary>
        private TimeZoneInfo       _timeZone;

        #region properties

        [PrimaryKey]
        public int Id { get; set; }

        public string AvatarFileId { get; set; }

        public string AvatarUrl { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public int Ftp { get; set; }

        public bool IsCadenceTriggeringPermitted { get; set; }

        [Obsolete("IsDeviceRelayedEnabled is a legacy user setting, from when we supported Device Relay.  It is no longer used")]
        public bool IsDeviceRelayEnabled { get; set; }

        public bool IsMale { get; set; }

        public bool IsMetric { get; set; }

        public bool IsSoundMuted { get; set; }

        public bool IsWorkoutTextSoundMuted { get; set; }

        public bool IsWorkoutTextHidden { get; set; }

        public string LastName { get; set; }

        public int PowerSmoothingPeriod { get; set; }

        public SynchronizationState SynchronizationState { get; set; }

        public int TrainingTypeId { get; set; }

        public int? TrainerId { get; set; }

        public DateTime Updated { get; set; }

        public DateTime? LastAppContact { get; set; }

        public string Username { get; set; }

        public double WeightKg { get; set; }

        public int WheelCircumference { get; set; }

        public string SelectedWorkoutTab { get; set; }

        public string MobileLastTrainingRootTabSelection { get; set; }

        /// <summary>
        /// These initializers give a newly constructed Member these values until they are assigned.
        /// Volume fields use different scales: 0.5 here and 50 for VideoVolume.
        /// </summary>
        public double IntervalBeepVolume { get; set; } = .5;

        public bool SkipAntHelp { get; set; }

        public string Roles { get; set; }

        public bool IsPrivate { get; set; } = true;

        public double VideoVolume { get; set; } = 50;

        public double RideStatsPanelHeight { get; set; } = 312;

        public bool ShowVirtualPowerPanel { get; set; } = true;

        public string TimeZoneInfoSerializedString
        {
            get => _timeZoneInfoSerializedString;
            // Clearing _timeZone before storing the new value makes TimeZone parse again on its
            // next read. Without this, an updated string would still yield the old zone.
            set
            {
                _timeZone = null;
                _timeZoneInfoSerializedString = value;
            }
        }

        /// <summary>
        /// [Ignore] keeps the TimeZoneInfo out of the table; only the serialized string is
        /// persisted.
        /// </summary>
        [Ignore]
        public TimeZoneInfo TimeZone
        {
            get
            {
                if (_timeZone == null)
                {
                    // A null or blank string returns the local zone without caching it, so every
                    // read repeats this check.
                    if (string.IsNullOrWhiteSpace(TimeZoneInfoSerializedString))
                    {
                        return TimeZoneInfo.Local;
                    }

                    try
                    {
                        // A malformed string is logged and replaced by the local zone. That
                        // fallback is cached, so the error is logged once until the string is set
                        // again.
                        _timeZone = TimeZoneInfo.FromSerializedString(TimeZoneInfoSerializedString);
                    }
                    catch (Exception e)
                    {
                        TrackingLastFileLogger.Log($"Error deserializing timezone string: {e}", GetType().Name, true);
                        _timeZone = TimeZoneInfo.Local;
                    }

                    return _timeZone;
                }

                return _timeZone;
            }
        }
        #endregion properties

        #region methods

        /// <summary>
        /// Splits Roles on commas without trimming or dropping empty entries. For example, "a,b"
        /// gives ["a","b"], "a, b" gives ["a"," b"], and null gives a one-element array holding an
        /// empty string.
        /// </summary>
        public string[] ParseRoles()
        {
            string roles = Roles ?? string.Empty;
            return roles?.Split(',').ToArray();
        }

        #endregion methods
    }
}
