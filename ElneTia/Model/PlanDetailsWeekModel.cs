namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Detail Week model for a given Plan.
    /// </summary>
    public class PlanDetailsWeekModel
    {
        /// <summary>
        /// The id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The plan name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tips for the week.
        /// </summary>
        public string Tips { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Monday Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Monday { get; set; }

        /// <summary>
        /// Tuesday Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Tuesday { get; set; }

        /// <summary>
        /// Wed Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Wednesday { get; set; }

        /// <summary>
        /// Thurs Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Thursday { get; set; }

        /// <summary>
        /// Friday Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Friday { get; set; }

        /// <summary>
        /// Saturday Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Saturday { get; set; }

        /// <summary>
        /// Sunday Items.
        /// </summary>
        public IEnumerable<PlanItemModel> Sunday { get; set; }
    }
}
