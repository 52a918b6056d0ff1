/*
 * Pairs a workout with flags recording whether the intro workout and the ramp test are completed.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client
{
    public class OnBoardingWorkoutWrapper
    {
        public Workout Workout { get; set; }
        public bool IntroWorkoutCompleted { get; set; }
        public bool RampTestCompleted { get; set; }
    }
}
