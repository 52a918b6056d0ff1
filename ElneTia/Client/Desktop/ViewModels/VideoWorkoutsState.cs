namespace ElneTia.Client.Desktop.ViewModels {
    /// <summary>
    /// Same states as the team workouts list, applied to video workouts.
    /// </summary>
    public enum VideoWorkoutsState {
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
