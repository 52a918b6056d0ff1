namespace ElneTia.Model
{
    /// <summary>
    /// A week of a plan.
    /// </summary>
    public class PlanWeekModel
    {
        /// <summary>
        /// The id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The week name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Tips for the week.
        /// </summary>
        public string Tips { get; set; }

        /// <summary>
        /// Sort order.
        /// </summary>
        public double SortOrder { get; set; }
    }
}
