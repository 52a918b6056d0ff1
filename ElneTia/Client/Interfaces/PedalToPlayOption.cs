namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Whether pedaling can start or stop the workout.
    /// </summary>
    public enum PedalToPlayOption
    {
        /// <summary>
        /// Pedaling neither starts nor stops the workout.
        /// </summary>
        None = 0,
        /// <summary>
        /// Pedaling can start the workout.
        /// </summary>
        Startable = 1,
        /// <summary>
        /// Pedaling can stop the workout.
        /// </summary>
        Stoppable = 2
    }
}
