namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// Model to track Plan Categories - partitions for the plans
    /// </summary>
    public class PlanCategoryModel
    {
        /// <summary>
        /// The Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The Category Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Category short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Long text description where we say "For riders who..."
        /// </summary>
        public string ForRidersWho { get; set; }

        /// <summary>
        /// The id of the parent category.
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// The sort order.
        /// </summary>
        public double SortOrder { get; set; }

        /// <summary>
        /// The updated.
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// The Zone1 Min.
        /// </summary>
        public int EnduranceZone { get; set; }
        
        /// <summary>
        /// The Zone2 Min.
        /// </summary>
        public int SustainedPowerZone { get; set; }

        /// <summary>
        /// The Zone3 Min.
        /// </summary>
        public int ThresholdZone { get; set; }

        /// <summary>
        /// The Zone4 Min.
        /// </summary>
        public int V02MaxZone { get; set; }
        
        /// <summary>
        /// The Zone5 Min.
        /// </summary>
        public int HighPowerZone { get; set; }
        
        /// <summary>
        /// The Zone6 Min.
        /// </summary>
        public int BurstPowerZone { get; set; }

        /// <summary>
        /// The hex color value
        /// </summary>
        public string Color { get; set; }
        
        /// <summary>
        /// The typical length of a workout in this category
        /// </summary>
        public int Duration { get; set; }
    }
}
