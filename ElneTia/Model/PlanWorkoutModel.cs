namespace ElneTia.Model
{
    using System;

    using ElneTia.Interfaces.Enum;

    /// <summary>
    /// A workout scheduled within a plan.
    /// </summary>
    public class PlanWorkoutModel
    {
        /// <summary>
        /// The workout id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The week of the plan.
        /// </summary>
        public int Week { get; set; }

        /// <summary>
        /// The day of the week.
        /// </summary>
        public int DayOfWeek { get; set; }

        /// <summary>
        /// The updated timestamp.
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// Indicates the lowest client version which supports this workout.
        /// </summary>
        public ClientSupportLevel ClientSupportLevel { get; set; }
    }
}
