/*
 * Exposes a single setup call for calendar onboarding.
 */
namespace ElneTia.Client.Interfaces
{
    public interface ICalendarOnboardingService
    {
        void Initialize();
    }
}
