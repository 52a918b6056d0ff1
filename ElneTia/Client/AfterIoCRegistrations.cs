/*
 * Startup wiring that resolves everything from the accessor, so each type must already be
 * resolvable when this runs. It registers the logout exception handler on the HTTP client, then
 * initializes calendar onboarding, the device info tracker, the client settings tracker and the
 * ride device tracker, in that order.
 */
using ElneTia.Client.Exceptions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client
{
    public static class AfterIoCRegistrations
    {
        public static void DoAfterRegistrationsSetup(IAccessor accessor)
        {
            var httpClient = accessor.Get<IHttpClient>();

            // The one-element array feeds the registration loop; any handler added to the array is
            // registered on the HTTP client the same way.
            foreach (var exceptionHandler in new LogoutMemberHttpExceptionHandler[] {accessor.Get<LogoutMemberHttpExceptionHandler>()})
            {
                httpClient.Register(exceptionHandler);
            }

            InitCalendarOnboarding(accessor);

            var deviceInfoTracker = accessor.Get<IClientDeviceInfoTracker>();
            deviceInfoTracker.InitializeAndTrackInfo();
            
            var clientSettingsTracker = accessor.Get<ClientSettingsTracker>();
            clientSettingsTracker.InitializeClientSettingsTracker();

            var deviceTracker = accessor.Get<RideDeviceTracker>();
            deviceTracker.InitializeRideDeviceTracker();
        }

        private static void InitCalendarOnboarding(IAccessor accessor)
        {
            var calendarOnboarding = accessor.Get<ICalendarOnboardingService>();
            calendarOnboarding.Initialize();
        }
    }
}
