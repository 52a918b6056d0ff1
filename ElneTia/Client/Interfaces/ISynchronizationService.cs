using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Services;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Runs and controls syncs with the server; a disabled sync stays off until every token is
    /// returned.
    /// </summary>
    public interface ISynchronizationService
    {
        /// <summary>
        /// Cancels the sync.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="indexWithLogEntries">When true log the reason in the database, which will ensure that log entries are uploaded even if the main work / device data upload is disabled. However, it does mean that the index may change and subsequent log entries won't get uploaded, and recovery back to normal can be painful.</param>
        void CancelSync(string reason, bool indexWithLogEntries);

        /// <summary>
        /// Cancels the currently running sync, and increments a counter to prevent any more syncs from running until all the
        /// cancellation tokens are returned (see <see cref="ReturnDisableSyncToken(DisableSyncToken)"/>)
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="indexWithLogEntries">When true log the reason in the database, which will ensure that log entries are uploaded even if the main work / device data upload is disabled. However, it does mean that the index may change and subsequent log entries won't get uploaded, and recovery back to normal can be painful.</param>
        DisableSyncToken CancelAndDisableSync(string reason, bool indexWithLogEntries);

        /// <summary>
        /// Returns the disable sync token.
        /// </summary>
        /// <param name="token">The token.</param>
        void ReturnDisableSyncToken(DisableSyncToken token);

        /// <summary>
        /// Gets the current sync state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        SynchronizingState State { get; }

        /// <summary>
        /// Gets an observable that contains progress notifications while the sync is running.
        /// </summary>
        /// <value>
        /// The sync progress.
        /// </value>
        IObservable<Tuple<SynchronizingState, ProgressInfo>> SyncProgress { get; }

        /// <summary>
        /// Latest value that SyncProgress emitted.
        /// </summary>
        Tuple<SynchronizingState, ProgressInfo> CurrentSyncProgress { get; }

        /// <summary>
        /// True once the current sync has finished.
        /// </summary>
        bool IsCurrentSyncComplete { get; }

        /// <summary>
        /// Syncs this instance.
        /// </summary>
        Task Sync();

        /// <summary>
        /// Syncs the member.
        /// </summary>
        /// <param name="member">The member.</param>
        Task SyncMember(Member member);

        /// <summary>
        /// Pushes the member.
        /// </summary>
        /// <param name="member">The member.</param>
        Task PushMember(Member member);

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        Task Execute(Commands.Command command);

        /// <summary>
        /// Syncs the calendar notes.
        /// </summary>
        /// <param name="workoutRecord">The workout record.</param>
        Task SyncNotes(WorkoutRecord workoutRecord);

        /// <summary>
        /// Syncs the calendar items.
        /// </summary>
        Task SyncCalendarItems();

        /// <summary>
        /// Syncs the teams.
        /// </summary>
        Task SyncTeams();

        /// <summary>
        /// Syncs the workout records for the member.
        /// </summary>
        Task SyncWorkoutRecords();

        /// <summary>
        /// Syncs the workouts the member has.
        /// </summary>
        Task SyncWorkouts();

        /// <summary>
        /// Uploads the logs that have not already been sent.
        /// </summary>
        Task UploadLogs();

        /// <summary>
        /// Uploads any device data that has not been sent.
        /// </summary>
        Task UploadDeviceData();
    }
}
