namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// unknown - but the server provides it to me so I store it here
    /// </summary>
    public class UpdatedWorkoutModel
    {
        /// <summary>
        /// Workout file id.
        /// </summary>
        public int WorkoutFileId { get; set; }

        /// <summary>
        /// Previous workout file id.
        /// </summary>
        public double? PreviousWorkoutFileId { get; set; }

        /// <summary>
        /// The is successful.
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// The last update.
        /// </summary>
        public DateTime LastUpdate { get; set; }
    }
}
