namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// json package model with the details
    /// </summary>
    public class JsonPackageModel
    {
        /// <summary>
        /// WeightedDataList
        /// </summary>
        public IList<WorkoutDataModel> WeightedDataList { get; set; }

        /// <summary>
        /// DataList
        /// </summary>
        public IList<WorkoutDataModel> DataList { get; set; }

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
