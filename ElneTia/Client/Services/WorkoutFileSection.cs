/*
 * Lists the sections of a workout file, plus None and NoChange.
 */
namespace ElneTia.Client.Services
{
    internal enum WorkoutFileSection
    {
        None,
        Header,
        Data,
        Text,
        Interval,
        Mode,
        NoChange,
        PeakPowerPhaseTarget
    }
}
