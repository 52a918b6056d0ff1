/*
 * Opens an onboarding popup for a member and invokes a callback when it closes.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    public interface ICalendarOnboardingPopupService
    {
        void OpenPopup(Domain.Member member, Domain.CurrentPlan hasPlan, Action popupClosed);
    }
}
