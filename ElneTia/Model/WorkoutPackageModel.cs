namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// The Workout Package Model - list of workouts with meta content about total count and last requested skip/take values.
    /// </summary>
    public class WorkoutPackageModel
    {
        /// <summary>
        /// The Workout List.
        /// </summary>
        public IList<WorkoutFileModel> WorkoutList { get; set; }

        /// <summary>
        /// The total list count for the package. (not count of workout list)
        /// </summary>
        public int TotalListCount { get; set; }

        /// <summary>
        /// The work out take value.
        /// </summary>
        public int WorkoutTake { get; set; }

        /// <summary>
        /// The workout skip value.
        /// </summary>
        public int WorkoutSkip { get; set; }
    }
}
