namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Details about a detail - for the plan detail page
    /// </summary>
    public class PlanDetailsModel
    {
        /// <summary>
        /// The plan id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The Plan's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// The Category Json
        /// </summary>
        public JsonPlanCategoryModel CategoryJson { get; set; }
        
        /// <summary>
        /// The category name.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// A bool indicating this plan is active for the current user.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// The id of the plan's record that's active. Zero if not active.
        /// </summary>
        public int ActivePlanRecordUrlId { get; set; }

        /// <summary>
        /// The name of the Active Plan record
        /// </summary>
        public string ActivePlanRecordName { get; set; }

        /// <summary>
        /// A bool indicating if we're able to change over to this plan from the plan they're in now.
        /// </summary>
        public bool CanChangeTo { get; set; }

        /// <summary>
        /// Bool indicating this plan is startable (aka matches their level and there's not an inactive record)
        /// </summary>
        public bool CanStart { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// List of weeks, with the plan items.
        /// </summary>
        public ICollection<PlanDetailsWeekModel> Weeks { get; set; }

        /// <summary>
        /// The hours per week.
        /// </summary>
        public decimal HoursPerWeek { get; set; }

        /// <summary>
        /// The tss per week.
        /// </summary>
        public double TSSPerWeek { get; set; }

        /// <summary>
        /// The work out count.
        /// </summary>
        public int WorkoutCount { get; set; }

        /// <summary>
        /// if this plan has any workouts - with swim, strength, etc - that are specific for triathletes
        /// </summary>
        public bool IsTriathlonPlan { get; set; }
    }
}
