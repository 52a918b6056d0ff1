namespace ElneTia.Model
{
    /// <summary>
    /// Defines how the WorkoutPoint's data is populated
    /// </summary>
    public enum WorkoutPointModelStatus
    {
        /// <summary>
        /// Starting point where things are not prepared
        /// </summary>
        None,

        /// <summary>
        /// Workout Metric Streams are injected into the WorkoutPoint
        /// </summary>
        Injected,

        /// <summary>
        /// User's UTW is suspended, WorkoutPoint now uses the last known state utilizing LastValue - Ex: User is sitting at a stop light caused by a car pulling up in the adjacent lane. They just right click on the lock and select Stop. Stats update themselves for the duration of the stop.
        /// </summary>
        Paused
    }
}
