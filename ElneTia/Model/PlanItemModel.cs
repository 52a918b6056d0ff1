namespace ElneTia.Model
{
    /// <summary>
    /// A model for a Plan Item - a base missing in itself
    /// 
    /// workout optional - designates that this item can either be a workout or a missing item
    /// </summary>
    public class PlanItemModel
    {
        /// <summary>
        /// The workout.
        /// </summary>
        public PlanDetailsWorkoutModel Workout { get; set; }
    }
}
