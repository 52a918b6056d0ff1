namespace ElneTia.Model
{
    /// <summary>
    /// Cut down, normalized model for workout data points.
    /// </summary>
    public class WorkoutDataModel
    {
        /// <summary>
        /// Torq
        /// </summary>
        public double? Torq { get; set; }

        /// <summary>
        /// Kmh
        /// </summary>
        public double? Kmh { get; set; }

        /// <summary>
        /// Watts
        /// </summary>
        public int? Watts { get; set; }

        /// <summary>
        /// KM
        /// </summary>
        public double? Km { get; set; }

        /// <summary>
        /// Distance
        /// </summary>
        public double? Distance { get; set; }

        /// <summary>
        /// Cadence
        /// </summary>
        public int? Cadence { get; set; }

        /// <summary>
        /// HRate
        /// </summary>
        public int? HRate { get; set; }

        /// <summary>
        /// Completed data
        /// </summary>
        public int? CompletedData { get; set; }

        /// <summary>
        /// Target data
        /// </summary>
        public double? TargetData { get; set; }

        /// <summary>
        /// Minutes?
        /// </summary>
        public double _minutes { get; set; }

        /// <summary>
        /// Ticks?
        /// </summary>
        public int? _ticks { get; set; }

        /// <summary>
        /// Workout data id?
        /// </summary>
        public int WorkoutDataId { get; set; }
    }
}
