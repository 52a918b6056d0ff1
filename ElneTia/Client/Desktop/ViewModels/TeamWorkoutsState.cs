namespace ElneTia.Client.Desktop.ViewModels {
    /// <summary>
    /// Tells apart having no groups, an empty group, and an empty category.
    /// </summary>
    public enum TeamWorkoutsState {
        EmptyGroups,
        EmptyGroupWorkouts,
        Groups,
        Workouts,
        /// <summary>
        /// no workouts in selected category
        /// </summary>
        EmptyWorkouts
    }
}
