namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// model to store interval information
    /// </summary>
    [Obsolete("Use V2.IntervalModel instead; still used server-side")]
    public class IntervalModel
    {
        /// <summary>
        /// Builds an interval that carries only a name and a tick range, for a ride recorded
        /// outdoors. Every other field keeps its default, so the power, heart rate, cadence, speed,
        /// torque and elevation stats are all zero, Duration and ActiveDuration are zero, and
        /// IntervalId, WorkoutFileId and MemberId are zero too. Callers that need those stats must
        /// fill them in afterwards. The ticks are stored as given, with no check that startTick is
        /// below endTick or that either is non-negative, so a reversed or empty range passes
        /// through unchanged. Name stays null when it is omitted, so anything that shows it needs a
        /// fallback label.
        /// </summary>
        public static IntervalModel ConstructForOutdoorRide(int startTick, int endTick, string name = null)
        {
            // Only Name, StartTick and EndTick are set here. JSStartTick and JSEndTick are
            // separate double fields and stay at 0.0, so code that reads the JS ticks will not see
            // this range unless it copies it over. IsCustom stays false and SortOrder stays 0,
            // which means several intervals built this way keep the order of the list that holds
            // them.
            return new IntervalModel() { Name = name, StartTick = startTick, EndTick = endTick };
        }

        /// <summary>
        /// IntervalId
        /// </summary>
        public int IntervalId { get; set; }

        /// <summary>
        /// WorkoutFileId
        /// </summary>
        public int WorkoutFileId { get; set; }

        /// <summary>
        /// WorkoutSummaryId
        /// </summary>
        public int WorkoutSummaryId { get; set; }

        /// <summary>
        /// IntervalTypeId
        /// </summary>
        public int IntervalTypeId { get; set; }

        /// <summary>
        /// SortOrder
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// StartTick
        /// </summary>
        public int StartTick { get; set; }

        /// <summary>
        /// EndTick
        /// </summary>
        public int EndTick { get; set; }

        /// <summary>
        /// MemberId
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Duration
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// ActiveDuration
        /// </summary>
        public int ActiveDuration { get; set; }

        /// <summary>
        /// DurationString
        /// </summary>
        public string DurationString { get; set; }

        /// <summary>
        /// DurationTimeSpan
        /// </summary>
        public TimeSpan DurationTimeSpan { get; set; }

        /// <summary>
        /// Kj
        /// </summary>
        public int Kj { get; set; }

        /// <summary>
        /// TSS
        /// </summary>
        public double TSS { get; set; }

        /// <summary>
        /// IntensityFactor
        /// </summary>
        public double IntensityFactor { get; set; }

        /// <summary>
        /// NormalizedPower
        /// </summary>
        public int NormalizedPower { get; set; }

        /// <summary>
        /// Distance
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// WattsMin
        /// </summary>
        public int WattsMin { get; set; }

        /// <summary>
        /// WattsAvg
        /// </summary>
        public int WattsAvg { get; set; }

        /// <summary>
        /// WattsMax
        /// </summary>
        public int WattsMax { get; set; }

        /// <summary>
        /// TargetMin
        /// </summary>
        public int TargetMin { get; set; }

        /// <summary>
        /// TargetAvg
        /// </summary>
        public int TargetAvg { get; set; }

        /// <summary>
        /// TargetMax
        /// </summary>
        public int TargetMax { get; set; }

        /// <summary>
        /// HRMin
        /// </summary>
        public int HRMin { get; set; }

        /// <summary>
        /// HRAvg
        /// </summary>
        public int HRAvg { get; set; }

        /// <summary>
        /// HRMax
        /// </summary>
        public int HRMax { get; set; }

        /// <summary>
        /// CadenceMin
        /// </summary>
        public int CadenceMin { get; set; }

        /// <summary>
        /// CadenceAvg
        /// </summary>
        public int CadenceAvg { get; set; }

        /// <summary>
        /// CadenceMax
        /// </summary>
        public int CadenceMax { get; set; }

        /// <summary>
        /// SpeedMin
        /// </summary>
        public double SpeedMin { get; set; }

        /// <summary>
        /// SpeedAvg
        /// </summary>
        public double SpeedAvg { get; set; }

        /// <summary>
        /// SpeedMax
        /// </summary>
        public double SpeedMax { get; set; }

        /// <summary>
        /// TorqueMin
        /// </summary>
        public double TorqueMin { get; set; }

        /// <summary>
        /// TorqueAvg
        /// </summary>
        public double TorqueAvg { get; set; }

        /// <summary>
        /// TorqueMax
        /// </summary>
        public double TorqueMax { get; set; }

        /// <summary>
        /// ElevationMin
        /// </summary>
        public double ElevationMin { get; set; }

        /// <summary>
        /// ElevationAvg
        /// </summary>
        public double ElevationAvg { get; set; }

        /// <summary>
        /// ElevationMax
        /// </summary>
        public double ElevationMax { get; set; }

        /// <summary>
        /// ElevationGain
        /// </summary>
        public double ElevationGain { get; set; }

        /// <summary>
        /// JSStartTick
        /// </summary>
        public double JSStartTick { get; set; }

        /// <summary>
        /// JSEndTick
        /// </summary>
        public double JSEndTick { get; set; }

        /// <summary>
        /// IsCustom
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// EffectivePowerTicks
        /// </summary>
        public int EffectivePowerTicks { get; set; }
    }
}
