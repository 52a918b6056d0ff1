/*
 * Workout row stored through sqlite-net: descriptive text, intensity figures, zone flags, media
 * links and a support level. Read-only properties derive values from stored ones: IsCustom from
 * MemberId, and IsRampTest and HasPrescribedValues from ClientSupportLevel. GetZones turns the
 * zone flags into display labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SQLite;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Client.Domain
{
    /// <summary>
    /// The debugger shows entries as, e.g., "Workout #12 Sweet Spot 60".
    /// </summary>
    [DebuggerDisplay("Workout #{Id} {Name}")]
    [Preserve(AllMembers = true)]
    public class Workout : IEntity<int>, IUpdatable, IWorkout
    {
        public static readonly int OutsideWorkoutType = 810;

        #region properties

        /// <summary>
        /// Id is both the primary key and the first column of a unique index over (Id, IsActive,
        /// Name). Because Id alone is already unique, the index adds no further restriction.
        /// </summary>
        [PrimaryKey]
        [Indexed(Name = "idx_Workout_WorkoutIdIsActiveName", Order = 0, Unique = true)]
        public int Id { get; set; }

        public int MemberId { get; set; }

        public float AverageFtpPercent { get; set; }

        public ClientSupportLevel ClientSupportLevel { get; set; }

        public DateTime Created { get; set; }

        public string Description { get; set; }

        public string WorkoutAlternateDescription { get; set; }

        public double? FtpMultiplier { get; set; }

        public string Goals { get; set; }

        public bool HasText { get; set; }

        public bool HasVideo { get; set; }

        public double IntensityFactor { get; set; }

        [Indexed(Name = "idx_Workout_WorkoutIdIsActiveName", Order = 1, Unique = true)]
        public bool IsActive { get; set; }

        public bool IsAnaerobic { get; set; }

        /// <summary>
        /// True for any MemberId other than 1. For example, MemberId 1 gives false and 42 gives
        /// true.
        /// </summary>
        public bool IsCustom => MemberId != 1;

        public bool IsEndurance { get; set; }

        /// <summary>
        /// Both of these are computed with no setter, so they follow ClientSupportLevel on every
        /// read.
        /// </summary>
        public bool IsRampTest => ClientSupportLevel == ClientSupportLevel.RampTest;

        /// <summary>
        /// The exact negation of IsRampTest: a ramp-test workout never reports prescribed values.
        /// </summary>
        public bool HasPrescribedValues => !IsRampTest;

        public bool IsSprint { get; set; }

        public bool IsSweetSpot { get; set; }

        public bool IsTempo { get; set; }

        public bool IsThreshold { get; set; }

        public bool IsVO2Max { get; set; }

        [Indexed(Name = "idx_Workout_WorkoutIdIsActiveName", Order = 2, Unique = true)]
        public string Name { get; set; }

        public int TotalTicks { get; set; }

        public double Tss { get; set; }

        public int Type { get; set; }

        public DateTime Updated { get; set; }

        public int VideoPublisherId { get; set; }

        public string VideoInstructionLink { get; set; }

        public string VideoPreviewLink { get; set; }
        #endregion properties

        #region methods

        /// <summary>
        /// Checks each flag on its own and adds labels in a fixed order from Endurance to Sprint,
        /// so several labels can appear together. For example, IsTempo and IsSprint give
        /// ["Tempo","Sprint"]; no flags set gives an empty list.
        /// </summary>
        public List<string> GetZones()
        {
            var zones = new List<string>();
            if (IsEndurance)
            {
                zones.Add("Endurance");
            }

            if (IsTempo)
            {
                zones.Add("Tempo");
            }

            if (IsSweetSpot)
            {
                zones.Add("Sweet Spot");
            }

            if (IsThreshold)
            {
                zones.Add("Threshold");
            }

            if (IsVO2Max)
            {
                zones.Add("VO2 Max");
            }

            if (IsAnaerobic)
            {
                zones.Add("Anaerobic");
            }

            if (IsSprint)
            {
                zones.Add("Sprint");
            }

            return zones;
        }

        #endregion methods
    }
}
