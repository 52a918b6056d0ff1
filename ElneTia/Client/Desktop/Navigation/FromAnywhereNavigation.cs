/*
 * Offers a calendar onboarding notification that any caller can raise. It needs no particular
 * source screen, and the supplied model is passed to the shown view model.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation
{
    public class FromAnywhereNavigation : NavigationModule<FromAnywhereNavigationViewModel>
    {
        readonly NavigationPath<FromAnywhereNavigationViewModel, CalendarOnboardingViewModel, CalendarOnboardingModel> _calendarOnboardingPath;

        public FromAnywhereNavigation(IAccessor accessor)
            : base(accessor)
        {
            _calendarOnboardingPath = As<CalendarOnboardingModel>()
                .Show<CalendarOnboardingViewModel>()
                .In(RegionNames.Notification)
                .WithModel(m => m);
        }

        public Task ShowCalendarOnboardingAsync(CalendarOnboardingModel model)
        {
            // A new FromAnywhereNavigationViewModel serves as the source because there is no real
            // originating view model.
            return _calendarOnboardingPath.Invoke(new FromAnywhereNavigationViewModel(), model);
        }
    }
}
