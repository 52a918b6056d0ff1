/*
 * Holds fixed English texts for the calendar onboarding prompt, which has one wording for an
 * ongoing plan and one for no plan.
 */
namespace ElneTia.Client.StringResources
{
    public static class CalendarStrings
    {
        /// <summary>
        /// Each body text below has a matching button label with the same OngoingPlan or NoPlan
        /// suffix.
        /// </summary>
        public const string OnboardingTextOngoingPlan = "To view your current plan in the app, you must go to your online calendar and add your plan.";
        public const string OnboardingTextNoPlan = "To view planned workouts in the app, you must go to your online calendar and add a plan or schedule individual workouts.";
        public const string OnboardingButtonTextNoPlan = "Try Now";
        public const string OnboardingButtonTextOngoingPlan = "Add Plan";
        public const string OnboardingTitle = "Introducing Calendar!";
        public const string OnboardingCloseButtonText = "Close";
    }
}
