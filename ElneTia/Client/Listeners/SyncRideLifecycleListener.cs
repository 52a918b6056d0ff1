/*
 * Holds synchronization off while a workout player exists and releases it around completion.
 * Creating a player takes a disable token from the synchronization service. Completing the workout
 * or cleaning up the player returns the token, and cleanup also triggers a sync. On completion the
 * record is placed on a 15-second hold and synced through the workout record service on a worker
 * thread. DisableSync refuses to take a second token while one is held.
 */
namespace ElneTia.Client.Listeners
{
    using System;
    using System.Threading.Tasks;
    using Domain;
    using Interfaces;
    using Services;
    using ElneTia.Interfaces;

    /// <summary>
    /// Turns sync on and off based on ride events.
    /// </summary>
    public class SyncRideLifecycleListener : AbstractRideServiceListener, IWorkoutCompletingListener
    {
        private readonly HoldManager _holdManager;
        private readonly ISynchronizationService _synchronizationService;
        private readonly IWorkoutRecordService _workoutRecordService;
        /// <summary>
        /// Non-null only while this listener holds sync disabled; DisableSync and StopDisablingSync
        /// are its only writers.
        /// </summary>
        private DisableSyncToken _disableSyncToken;

        public int Priority { get; }

        public SyncRideLifecycleListener(
            ISynchronizationService synchronizationService,
            IWorkoutRecordService workoutRecordService,
            HoldManager holdManager)
        {
            _holdManager = holdManager ?? throw new ArgumentNullException(nameof(holdManager));
            _synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            _workoutRecordService = workoutRecordService ?? throw new ArgumentNullException(nameof(workoutRecordService));
        }

        protected override void OnNewPlayer(IWorkoutPlayer workoutPlayer)
        {
            DisableSync("a WorkoutPlayer was created");
        }

        protected override void OnCurrentPlayerCleanedUp(IWorkoutPlayer workoutPlayer)
        {
            StopDisablingSync();

            // this can help if a trickily timed close causes WorkoutRecord to get saved but SyncMessage to not to get saved
            _synchronizationService.Sync();
        }

        protected override void OnWorkoutCompleted(IWorkoutPlayer workoutPlayer)
        {
            // Starts the save without awaiting it, so this override returns before the record has
            // been synced.
            XOnWorkoutCompleted(workoutPlayer);
        }

        public async Task XOnWorkoutCompleted(IWorkoutPlayer workoutPlayer)
        {
            // Records of any other type, and null, are skipped.
            if (workoutPlayer.WorkoutRecord is WorkoutRecord workoutRecord)
            {
                _holdManager.PlaceOnHold(workoutRecord, TimeSpan.FromSeconds(15));

                // take the workout record and save it
                // uploading to the server will automatically happen in the background
                await Task.Run(() =>
                {
                    try
                    {
                        // Failures are logged and rethrown, so the task returned by this method
                        // faults.
                        _workoutRecordService.Sync(workoutRecord);
                    }
                    catch (Exception e)
                    {
                        TrackingLastFileLogger.LastInstance?.WriteLine(e.ToString(), $"Failed to sync completed ride", true);
                        throw;
                    }
                });
            }
        }

        public Task OnWorkoutCompleting(WorkoutRecord workoutRecord, IIntervalData[] intervals)
        {
            // Returns the token at completion; a later cleanup call then finds no token and only
            // triggers Sync.
            StopDisablingSync();

            return Task.FromResult(true);
        }

        private void DisableSync(string reason)
        {
            // Overwriting a held token would lose it without returning it, so a second call is
            // logged and ignored.
            if (_disableSyncToken != null)
            {
                TrackingLastFileLogger.Log($"WARN DisableSync call would leak a disable token. This looks like a bug. Ignoring method call.", GetType().Name, true);
                return;
            }

            _disableSyncToken = _synchronizationService.CancelAndDisableSync(reason, false);
        }

        private void StopDisablingSync()
        {
            // Does nothing when no token is held, so both completion and cleanup can call it.
            if (_disableSyncToken != null)
            {
                _synchronizationService.ReturnDisableSyncToken(_disableSyncToken);
                _disableSyncToken = null;
            }
        }
    }
}
