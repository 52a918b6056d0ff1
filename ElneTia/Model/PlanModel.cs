namespace ElneTia.Model
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// Model for the plan meta (e.g. we are keeping out the workouts here tho we will eventually want a base path model not tied to the db)
    /// </summary>
    public class PlanModel
    {
        /// <summary>
        /// The id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The last update.
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Name of the plan.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// the hex color to use for workouts in this plan in the Manage Plans page
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// category
        /// </summary>
        public int PlanCategoryId { get; set; }

        /// <summary>
        /// Short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Sort order.
        /// </summary>
        public double SortOrder { get; set; }

        /// <summary>
        /// List of weeks.
        /// </summary>
        public IList<PlanWeekModel> Weeks { get; set; }

        /// <summary>
        /// Workouts
        /// </summary>
        public IList<PlanWorkoutModel> Workouts { get; set; }

        /// <summary>
        /// if this plan has any workouts - with swim, strength, etc - that are specific for triathletes
        /// </summary>
        public bool IsTriathlonPlan { get; set; }
    }
}
