/*
 * Pairs a WorkoutRecord with a Workout for a day's calendar rides.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Calendar
{
    public class Ride
    {
        public WorkoutRecord WorkoutRecord { get; set; }
        public Workout Workout { get; set; }
    }
}
