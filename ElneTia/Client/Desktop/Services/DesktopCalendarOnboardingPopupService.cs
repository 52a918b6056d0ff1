/*
 * Opens the calendar onboarding view through app-wide navigation, passing along the current plan,
 * and then invokes the caller's popupClosed callback. OpenPopup only queues the work on the main
 * thread and returns right away. The actual show happens later in DoOpenPopup.
 */
using System;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    public class DesktopCalendarOnboardingPopupService : ICalendarOnboardingPopupService
    {
        private readonly IDispatcherService _dispatcher;
        private readonly FromAnywhereNavigation _navigation;

        public DesktopCalendarOnboardingPopupService(IDispatcherService dispatcher, FromAnywhereNavigation navigation)
        {
            // Null dependencies are rejected at construction, so the queued work can dereference
            // them without checks.
            _dispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
            _navigation = navigation ?? throw new ArgumentNullException("navigation");
        }

        public void OpenPopup(Member member, CurrentPlan currentPlan, Action popupClosed)
        {
            // Navigation is UI work, so it is marshalled to the main thread; the caller gets
            // control back before the view is shown.
            _dispatcher.BeginInvokeOnMainThread(() => DoOpenPopup(member, currentPlan, popupClosed));
        }

        private void DoOpenPopup(Member member, CurrentPlan currentPlan, Action popupClosed)
        {
            _navigation.ShowCalendarOnboardingAsync(new CalendarOnboardingModel()
            {
                CurrentPlan = currentPlan
            });
            // The show call's task is not awaited, so this callback runs as soon as
            // ShowCalendarOnboardingAsync returns.
            popupClosed();
        }
    }
}
