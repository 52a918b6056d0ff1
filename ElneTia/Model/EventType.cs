namespace ElneTia.Model
{
    /// <summary>
    /// Unspecified is 2, not 0, so an uninitialized value reads as ElneTiaWorkout.
    /// </summary>
    public enum EventType
    {
        ElneTiaWorkout = 0,
        OtherWorkout = 1,
        Unspecified = 2
    }
}
