/*
 * Plays alert sounds while a workout player runs. For each new player it subscribes to total-time
 * updates, playing an Up or Down cue as the current interval nears its end. It also subscribes to
 * the workout text stream, filtered through the nested converter, and plays a chime when new
 * instructional text appears. Both subscriptions are registered with one lifetime manager that is
 * purged when the player is cleaned up.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Listeners
{
    /// <summary>
    /// Play sounds on certain workout events
    /// </summary>
    public class RideServiceSoundListener : AbstractRideServiceListener
    {
        private readonly IMemberService _memberService;
        private readonly ISoundService _soundService;
        private readonly WorkoutTextUpdatedToSoundEventsConverter _workoutTextUpdatedToSoundEventsConverter;

        /// <summary>
        /// Latches once the interval-end check has fired, so it fires a single time within the
        /// 3-tick window; it resets as soon as the distance grows past 3.
        /// </summary>
        private bool _intervalStartNotificationSent;
        private readonly LifetimeManager _perPlayerLifetimeManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="RideServiceSoundListener"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        /// <param name="soundService">The alert sound player.</param>
        /// <param name="schedulerProvider">The scheduler provider.</param>
        public RideServiceSoundListener(IMemberService memberService, ISoundService soundService, ISchedulerProvider schedulerProvider)
        {
            _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
            _soundService = soundService ?? throw new ArgumentNullException(nameof(soundService));

            _workoutTextUpdatedToSoundEventsConverter = new WorkoutTextUpdatedToSoundEventsConverter(_memberService, schedulerProvider.Default);
            _perPlayerLifetimeManager = new LifetimeManager();
        }

        protected override void OnNewPlayer(IWorkoutPlayer workoutPlayer)
        {
            // notify when every second its time for the next interval
            workoutPlayer.TotalTimeUpdated.Subscribe(ticks =>
            {
                // Ticks that arrive while the player is not running are ignored.
                if (workoutPlayer.IsRunning)
                {
                    PlayIntervalSound(ticks, workoutPlayer.CurrentInterval, workoutPlayer.NextInterval);
                }
            }).RegisterWith(_perPlayerLifetimeManager);


            _workoutTextUpdatedToSoundEventsConverter.Convert(workoutPlayer.WorkoutTextUpdated)
                .Subscribe(_ => PlayWorkoutTextAppearingSound()).RegisterWith(_perPlayerLifetimeManager);
        }

        /// <summary>
        /// Disposes the subscriptions registered in OnNewPlayer.
        /// </summary>
        protected override void OnCurrentPlayerCleanedUp(IWorkoutPlayer workoutPlayer)
        {
            _perPlayerLifetimeManager.Purge();
        }

        /// <summary>
        /// Plays the interval sound.
        /// </summary>
        /// <param name="workoutDataTicks">Current ticks.</param>
        /// <param name="currentInterval">Current interval.</param>
        /// <param name="nextInterval">Next interval</param>
        public void PlayIntervalSound(int workoutDataTicks, IIntervalData currentInterval, IIntervalData nextInterval)
        {
            // Holds the absolute tick distance to the current interval's End, so ticks just past
            // the end also count. Example: End 600 at tick 598 gives 2, inside the window; tick
            // 590 gives 10, outside it.
            int timeFromStart = Math.Abs(currentInterval.End - workoutDataTicks);
            if (timeFromStart > 3)
            {
                _intervalStartNotificationSent = false;
            }
            // The first tick within 3 of the end fires; later ticks in the window are skipped
            // until the flag resets.
            if (timeFromStart <= 3 && !_intervalStartNotificationSent)
            {
                _intervalStartNotificationSent = true;
                // The flag is set even when nothing plays (no next interval or sound muted), so
                // unmuting within the window does not replay the cue.
                if (nextInterval != null && !IsSoundMuted())
                {
                    // The sound is Down only when the next start power is strictly lower. Equal
                    // power plays Up.
                    _soundService.PlayAlertSound(nextInterval.StartTargetPower < currentInterval.StartTargetPower ? Sound.Down : Sound.Up);
                }
            }
        }

        private bool IsSoundMuted()
        {
            // With no current member, sound is treated as muted.
            return _memberService.CurrentMember?.IsSoundMuted ?? true;
        }

        private void PlayWorkoutTextAppearingSound()
        {
            _soundService.PlayAlertSound(Sound.WorkoutTextAppearing);
        }

        /// <summary>
        /// Turns workout text updates into sound events: one per change in instructional text, and
        /// only when enough time has passed since the previous distinct text.
        /// </summary>
        public class WorkoutTextUpdatedToSoundEventsConverter
        {
            private static readonly TimeSpan MinimumTimeBetweenSounds = TimeSpan.FromSeconds(15);
            private readonly IMemberService _memberService;
            private readonly IScheduler _scheduler;

            public WorkoutTextUpdatedToSoundEventsConverter(IMemberService memberService, IScheduler scheduler)
            {
                _memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
                _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            }

            public IObservable<Unit> Convert(IObservable<IWorkoutText> textUpdates)
            {
                // The member is read once, when Convert is called, and the filter below uses that
                // snapshot for the whole subscription.
                var member = _memberService.CurrentMember;

                // TimeInterval measures from the previous distinct text, or from subscription for
                // the first one, not from the last sound played. Example: subscribe at 0s, with
                // texts at 20s, 30s and 50s. The 20s text plays, the 30s text is dropped (10s
                // gap), and the 50s text plays (20s since 30s).
                return textUpdates.Where(x => !string.IsNullOrWhiteSpace(x?.Text) && x != null && x.IsInstructionalText && member != null && !member.IsWorkoutTextHidden && !member.IsWorkoutTextSoundMuted)
                    .DistinctUntilChanged(x => x.Text)
                    .TimeInterval(_scheduler)
                    .Where(x => x.Interval >= MinimumTimeBetweenSounds)
                    .Select(x => Unit.Default);
            }
        }
    }
}
