/*
 * Decides when to show the calendar onboarding popup to the signed-in member, and shows it at most
 * once per member. On each member change it looks up a stored setting that marks the popup as
 * already shown. If none is found, it fetches the member's current plan, waiting for connectivity
 * first when offline and retrying on a growing delay after failures. Both a successful fetch and
 * every riding-state change lead to ShowPopupIfNeeded, which opens the popup only when all
 * conditions hold. The popup's shown callback persists the marker setting.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public abstract class CalendarOnboardingService : ICalendarOnboardingService
    {
        private const string CalendarOnboardingShownId = "CalendarOnboardingShown";
        /// <summary>
        /// Seconds before the first retry. Each failed fetch doubles the next delay.
        /// </summary>
        private const int StartingRetryDelay = 10;
        /// <summary>
        /// Once the pending delay reaches this value, a failure stops retrying and resets the
        /// delay. From a start of 10 this allows retries after 10, 20, 40 and 80 seconds.
        /// </summary>
        private const int MaxRetryDelay = 160;

        private readonly ApiClientContext _ctx;
        private readonly INetworkConnectivityService _networkConnectivityService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IRideService _rideService;
        private readonly ICalendarOnboardingPopupService _calendarOnboardingPopupService;
        private readonly IMemberService _memberService;
        private IDisposable _isConnectedChangedSubscription;
        /// <summary>
        /// Guarded by _syncRoot, because member changes, plan fetches and ride changes can call
        /// ShowPopupIfNeeded on different threads. No code here sets it back to false.
        /// </summary>
        private bool _popupHasBeenShownBefore;
        private CurrentPlan _currentPlan;
        private Member _member;
        private bool _canDisplayOnboardingMessage;
        private readonly object _syncRoot = new object();
        private int _retryDelayInSeconds = StartingRetryDelay;

        /// <summary>
        /// Subclasses can override this to hold the popup back while the current screen is
        /// unsuitable. ShowPopupIfNeeded checks it each time.
        /// </summary>
        protected virtual bool IsCurrentNavigationOKForPopup => true;

        public CalendarOnboardingService(ApiClientContext ctx, 
            INetworkConnectivityService networkConnectivityService, 
            IUnitOfWork unitOfWork,
            IRideService rideService,
            ICalendarOnboardingPopupService calendarOnboardingPopupService,
            IMemberService memberService)
        {
            _ctx = ctx;
            _networkConnectivityService = networkConnectivityService;
            _unitOfWork = unitOfWork;
            _rideService = rideService;
            _calendarOnboardingPopupService = calendarOnboardingPopupService;
            _memberService = memberService;
        }

        public virtual void Initialize()
        {
            // Every riding-state change, including the end of a ride, re-checks whether the popup
            // can now be shown.
            _rideService.IsRidingChanged.Subscribe(_ => ShowPopupIfNeeded());
            // StartWith runs MemberChanged once at once for the member who is already signed in,
            // not only on later changes.
            _memberService.CurrentMemberChanged.StartWith(_memberService.CurrentMember).Subscribe(member => MemberChanged(member));
        }

        private async Task MemberChanged(Member member)
        {
            _member = member;

            // On sign-out, retry state, any pending connectivity wait and the fetched plan are
            // dropped so nothing carries over. _popupHasBeenShownBefore is left unchanged.
            if (_member == null)
            {
                _retryDelayInSeconds = StartingRetryDelay;
                _isConnectedChangedSubscription?.Dispose();
                _isConnectedChangedSubscription = null;
                _currentPlan = null;
                return;
            }

            lock (_syncRoot)
            {
                if (_popupHasBeenShownBefore) return;

                // The key is the prefix and the member id, for example
                // "CalendarOnboardingShown_42". OnPopupShown writes the same key.
                _popupHasBeenShownBefore = _unitOfWork.GetById<GlobalSetting, string>(string.Format("{0}_{1}", CalendarOnboardingShownId, _member.Id)) != null;

                if (_popupHasBeenShownBefore) return;
            }

            await NetworkCheck();
        }

        private async Task NetworkCheck()
        {
            if (_networkConnectivityService.IsConnected)
            {
                await PerformCheck();
            }
            else
            {
                _retryDelayInSeconds = StartingRetryDelay;
                // Runs the check on the first IsConnectedChanged notification, whatever its value,
                // and then disposes the subscription so it fires only once.
                _isConnectedChangedSubscription = _networkConnectivityService.IsConnectedChanged.Subscribe(async isConnected =>
                {
                    await PerformCheck();

                    _isConnectedChangedSubscription?.Dispose();
                    _isConnectedChangedSubscription = null;
                });
            }
        }

        private async Task PerformCheck()
        {
            try
            {
                _currentPlan = await _ctx.CurrentPlan.Get();
            }
            catch (Exception ex)
            {
                TrackingLastFileLogger.Log(ex.ToString(), nameof(CalendarOnboardingService), false);

                // A failure while the delay is at or above 160 ends the retry chain. Resetting the
                // delay to 10 lets a later member change or reconnect start a fresh chain.
                if (_retryDelayInSeconds >= MaxRetryDelay)
                {
                    _retryDelayInSeconds = StartingRetryDelay;
                }
                else
                {
                    // The current delay is captured before doubling. With _retryDelayInSeconds at
                    // 20, this schedules a retry in 20 seconds and leaves 40 for the next failure.
                    var delay = _retryDelayInSeconds;
                    _retryDelayInSeconds *= 2;
                    Observable
                        .Timer(TimeSpan.FromSeconds(delay))
                        .Subscribe(async _ => await NetworkCheck());
                }

                return;
            }

            // Reached only after a successful fetch, so _currentPlan is set for the checks inside
            // ShowPopupIfNeeded.
            ShowPopupIfNeeded();
        }
        
        protected void ShowPopupIfNeeded()
        {
            lock (_syncRoot)
            {
                // Every condition must pass: a member is signed in, the popup has not been shown,
                // no ride is in progress, navigation allows it and a plan has been fetched.
                if (_member == null || _popupHasBeenShownBefore || _rideService.IsRiding || !IsCurrentNavigationOKForPopup || _currentPlan == null) return;
                
                // The flag is set inside the lock, before the popup opens, so two
                // near-simultaneous triggers cannot both open it.
                _popupHasBeenShownBefore = true;
            }

            _calendarOnboardingPopupService.OpenPopup(_member, _currentPlan, OnPopupShown);
        }

        private void OnPopupShown()
        {
            // Persisting the marker lets MemberChanged skip the popup for this member in later
            // sessions. It is written only when the popup service invokes this callback.
            _unitOfWork.Create<GlobalSetting>(gs =>
            {
                gs.Id = string.Format("{0}_{1}", CalendarOnboardingShownId, _member.Id);
                gs.Value = "true";
            });

            _unitOfWork.Commit();
        }
    }
}
