namespace ElneTia.Client.Api.Adapters.V1
{
    /// <summary>
    /// Interval type ids sent to the server: the whole-workout interval is 0, any other 1.
    /// </summary>
    public enum IntervalTypes
    {
        Workout = 0,
        Normal = 1
    }
}
