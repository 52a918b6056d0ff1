/*
 * Adapts the shared calendar onboarding service to the desktop. The popup is allowed only once the
 * presentation engine reports the app is past login and sync. Every navigation event re-runs the
 * base class's check for whether the popup should be shown.
 */
using ElneTia.Client.Api;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using System;

namespace ElneTia.Client.Desktop.Services
{
    public class DesktopCalendarOnboardingService : CalendarOnboardingService
    {
        private readonly IPresentationEngine _presentation;

        public DesktopCalendarOnboardingService(ApiClientContext ctx, INetworkConnectivityService networkConnectivityService, IUnitOfWork unitOfWork, IRideService rideService, ICalendarOnboardingPopupService calendarOnboardingPopupService, IMemberService memberService, IPresentationEngine presentation)
            : base(ctx, networkConnectivityService, unitOfWork, rideService, calendarOnboardingPopupService, memberService)
        {
            _presentation = presentation ?? throw new ArgumentNullException("presentation");
        }

        /// <summary>
        /// The gate is presentation state, not a specific screen, so any post-login page qualifies.
        /// </summary>
        protected override bool IsCurrentNavigationOKForPopup => _presentation.IsPastLoginAndSync();

        public override void Initialize()
        {
            // Base initialization runs first, so its state exists before any navigation event can
            // call ShowPopupIfNeeded.
            base.Initialize();
            _presentation.Navigated.Subscribe(_ => ShowPopupIfNeeded());
        }
    }
}
