/*
 * Holds a workout record: identity, owning member id, descriptive text, media links, intensity and
 * stress figures, and one flag per training zone. IsRampTest is derived from ClientSupportLevel,
 * and HasPrescribedValues is its inverse, so both change whenever ClientSupportLevel is set.
 * GetZones turns the zone flags into display names.
 */
using System;
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Shared.Services.Domain
{
    [PreserveAttribute(AllMembers = true)]
    public class Workout : IEntity<int>, IWorkout
    {
        public int Id { get; set; }

        public int MemberId { get; set; }

        public float AverageFtpPercent { get; set; }

        public ClientSupportLevel ClientSupportLevel { get; set; }

        public DateTime Created { get; set; }

        public string Description { get; set; }

        public double? FtpMultiplier { get; set; }

        public string Goals { get; set; }

        public bool HasText { get; set; }

        public bool HasVideo { get; set; }

        public double IntensityFactor { get; set; }

        public bool IsActive { get; set; }

        public bool IsAnaerobic { get; set; }

        public bool IsEndurance { get; set; }

        /// <summary>
        /// Computed rather than stored: true only when ClientSupportLevel equals RampTest.
        /// </summary>
        public bool IsRampTest => ClientSupportLevel == ClientSupportLevel.RampTest;

        /// <summary>
        /// A ramp test has no prescribed values; every other support level does.
        /// </summary>
        public bool HasPrescribedValues => !IsRampTest;

        public bool IsSprint { get; set; }

        public bool IsSweetSpot { get; set; }

        public bool IsTempo { get; set; }

        public bool IsThreshold { get; set; }

        public bool IsVO2Max { get; set; }

        public string Name { get; set; }

        public int TotalTicks { get; set; }

        public double Tss { get; set; }

        public int Type { get; set; }

        public DateTime Updated { get; set; }

        public int VideoPublisherId { get; set; }
        public string VideoInstructionLink { get; set; }

        public string VideoPreviewLink { get; set; }

        /// <summary>
        /// Builds a fresh list on each call, adding one name per set flag in a fixed order from
        /// Endurance to Sprint. For example, IsTempo and IsVO2Max together give "Tempo", "VO2 Max";
        /// with no flags set the list is empty.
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
    }
}
