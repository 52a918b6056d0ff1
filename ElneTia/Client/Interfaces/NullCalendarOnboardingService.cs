/*
 * Calendar onboarding service whose Initialize does nothing.
 */
namespace ElneTia.Client.Interfaces
{
    public class NullCalendarOnboardingService : ICalendarOnboardingService
    {
        public void Initialize()
        {
        }
    }
}
