namespace ElneTia.Model
{
    /// <summary>
    /// Details about the workout for the plan detail page.
    /// </summary>
    public class PlanDetailsWorkoutModel
    {
        /// <summary>
        /// The Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// MemberId
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// The name of the workout
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The image path.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// The duration.
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// The tss.
        /// </summary>
        public double TSS { get; set; }

        /// <summary>
        /// The intensity factor.
        /// </summary>
        public double IntensityFactor { get; set; }

        /// <summary>
        /// The normalized power.
        /// </summary>
        public double NormalizedPower { get; set; }

        /// <summary>
        /// The KJ.
        /// </summary>
        public int Kj { get; set; }
    }
}
