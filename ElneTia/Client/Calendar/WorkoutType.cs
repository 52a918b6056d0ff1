/*
 * Lists the kinds a calendar workout entry can be assigned.
 */
namespace ElneTia.Client.Calendar
{
    public enum WorkoutType
    {
        IndoorWorkout,
        OutdoorWorkout,
        Bike,
        Run,
        Swim,
        Other
    }
}
