namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// json package model with the details
    /// </summary>
    public class JsonFullStoragePackageModel
    {
        /// <summary>
        /// WorkoutDataPoints
        /// </summary>
        public IList<WorkoutPointModel> WorkoutDataPoints { get; set; }

        /// <summary>
        /// WorkoutFilePoints
        /// </summary>
        public IList<SimpleFilePointModel> WorkoutFilePoints { get; set; }
        
        /// <summary>
        /// ExtendIntervals
        /// </summary>
        public IList<V3.ExtendIntervalModel> ExtendIntervals { get; set; }
    }
}
