/*
 * Sync calls pass flags to Run, which waits on a single-slot semaphore, skips everything while any
 * disable token is held, and otherwise walks the step table in order. A lock on the token set
 * guards the cancel flag and the running command together, so CancelSync can stop the running
 * command and keep later steps from starting. Execute runs a single command directly, without the
 * semaphore or the token check. Progress from each step is tagged with its part and step, stored,
 * and republished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Commands;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using S = ElneTia.Client.Interfaces.SynchronizingState;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Runs the sync commands, one run at a time: the bulk commands in the order their data depends
    /// on, then the ride fix-ups and the log upload. Each run publishes its start and its end on the
    /// bus (completed, or canceled); the commands publish their own progress, which SyncProgress
    /// repeats with the part being synced.
    /// </summary>
    public class SynchronizationService : Component, ISynchronizationService
    {
        /// <summary>
        /// Each command with the part it syncs and the progress step the screens show while it runs.
        /// </summary>
        private static readonly (S Part, S Step, Type Command)[] Steps =
        {
            (S.WorkoutTag, S.UpdatingWorkouts, typeof(WorkoutTagSyncCommand)),
            (S.Trainer, S.None, typeof(TrainerSyncCommand)),
            (S.DeviceDetails, S.None, typeof(DeviceDetailSyncCommand)),
            (S.AntManufacturers, S.None, typeof(AntManufacturersSyncCommand)),
            (S.DynamicContent, S.None, typeof(DynamicContentSyncCommand)),
            (S.PlanCategory, S.UpdatingWorkouts, typeof(PlanCategorySyncCommand)),
            (S.Plan, S.UpdatingWorkouts, typeof(PlanSyncCommand)),
            (S.Workout, S.UpdatingWorkouts | S.DownloadingWorkouts, typeof(WorkoutSyncCommand)),
            (S.Team, S.UpdatingWorkouts, typeof(TeamSyncCommand)),
            (S.Annotation, S.DownloadingAnnotations, typeof(AnnotationSyncCommand)),
            (S.CalendarRecurrence, S.DownloadingCalendar, typeof(CalendarRecurrenceSyncCommand)),
            (S.PlannedActivity, S.DownloadingCalendar, typeof(PlannedActivitySyncCommand)),
            (S.PlannedActivity, S.DownloadingCalendar, typeof(PlannedActivityGroupSyncCommand)),
            (S.WorkoutRecord, S.DownloadingDetails, typeof(WorkoutRecordSyncCommand)),
            (S.WorkoutRecord, S.DownloadingDetails, typeof(DownloadRidesCommand)),
            (S.FixUpWorkoutRecord, S.DetectingPowers, typeof(FixUpRidesCommand)),
            (S.Logs, S.None, typeof(UploadLogsCommand)),
        };

        /// <summary>
        /// Awaited for the whole of Run, so a second sync call waits for the first to end instead
        /// of overlapping; Execute never takes it.
        /// </summary>
        private readonly SemaphoreSlim _runLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Also the lock object for _canceled and _current; while it holds any token, Run returns
        /// without doing anything.
        /// </summary>
        private readonly HashSet<DisableSyncToken> _disableTokens = new HashSet<DisableSyncToken>();
        private readonly Subject<Tuple<S, ProgressInfo>> _syncProgress = new Subject<Tuple<S, ProgressInfo>>();
        /// <summary>
        /// Set under the lock so CancelSync can cancel whichever step is running; null between
        /// runs.
        /// </summary>
        private Command _current;
        /// <summary>
        /// Set by CancelSync and cleared at the start of each run that is not disabled, so a cancel
        /// that arrives between runs does not stop the next one.
        /// </summary>
        private bool _canceled;
        private S _state;

        public SynchronizationService(IAccessor accessor) : base(accessor)
        {
        }

        /// <summary>
        /// Holds the running step's part combined with its progress step, and None between runs;
        /// RaiseAndSetIfChanged raises a change only when the value differs.
        /// </summary>
        public S State
        {
            get => _state;
            private set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public IObservable<Tuple<S, ProgressInfo>> SyncProgress => _syncProgress;

        /// <summary>
        /// Run never clears this, so it keeps the last reported progress after a run ends.
        /// </summary>
        public Tuple<S, ProgressInfo> CurrentSyncProgress { get; private set; }

        /// <summary>
        /// Starts true and is false only from the start to the end of a run; a run that returns
        /// because sync is disabled leaves it unchanged.
        /// </summary>
        public bool IsCurrentSyncComplete { get; private set; } = true;

        /// <summary>
        /// A step runs when its Part shares any bit with these flags, so which commands run depends
        /// on the flag values.
        /// </summary>
        public Task Sync() => Run(S.FullSync | S.WorkoutTag);

        /// <summary>
        /// Passes the same flags as SyncWorkoutRecords, so both calls run the same steps.
        /// </summary>
        public Task SyncCalendarItems() => Run(S.WorkoutRecordSync);

        public Task SyncTeams() => Run(S.Team);

        public Task SyncWorkoutRecords() => Run(S.WorkoutRecordSync);

        public Task SyncWorkouts() => Run(S.WorkoutSync);

        /// <summary>
        /// Built here rather than resolved, so it has no accessor until Execute supplies one.
        /// </summary>
        public Task SyncMember(Member member) => Execute(new MemberSyncCommand(MemberService, member));

        public Task PushMember(Member member)
        {
            // The entity is set on the resolved command before it runs.
            var command = GetDependency<MemberForcePushCommand>();
            command.Entity = member;
            return Execute(command);
        }

        public Task SyncNotes(WorkoutRecord workoutRecord)
        {
            var command = GetDependency<NotesSyncCommand>();
            command.Entity = workoutRecord;
            return Execute(command);
        }

        public Task UploadLogs() => Execute(GetDependency<UploadLogsCommand>());

        public Task UploadDeviceData() => Execute(GetDependency<UploadDeviceDataCommand>());

        /// <summary>
        /// Runs one command at once, beside any run; its failure reaches the caller.
        /// </summary>
        public Task Execute(Command command)
        {
            // An accessor the command already has is kept; only a missing one is filled in.
            command.Accessor = command.Accessor ?? Accessor;
            return command.ExecuteAsync();
        }

        public void CancelSync(string reason, bool indexWithLogEntries)
        {
            LogWriter.WriteLine($"Canceling sync: {reason}", indexWithLogEntries);
            lock (_disableTokens)
            {
                _canceled = true;
                // Cancels only the running step; setting _canceled makes Run stop before the next
                // step and end with the canceled event.
                _current?.Cancel();
            }
        }

        public DisableSyncToken CancelAndDisableSync(string reason, bool indexWithLogEntries)
        {
            // The token is added before the cancel, so a run that gets the semaphore after this
            // point sees the token and returns instead of clearing the cancel flag and starting
            // over.
            var token = new DisableSyncToken();
            lock (_disableTokens)
            {
                _disableTokens.Add(token);
            }
            CancelSync(reason, indexWithLogEntries);
            return token;
        }

        /// <summary>
        /// Removing a token that is not held does nothing; sync starts again only on the next Run
        /// call after the last token is returned.
        /// </summary>
        public void ReturnDisableSyncToken(DisableSyncToken token)
        {
            lock (_disableTokens)
            {
                _disableTokens.Remove(token);
            }
        }

        /// <summary>
        /// Runs the steps of the given parts in order after any run before it; a failed step is
        /// logged and the next one runs. Nothing runs while sync is disabled.
        /// </summary>
        private async Task Run(S parts)
        {
            // The using block keeps the semaphore for the whole run, including when a step throws.
            using (await _runLock.AsAsyncLock())
            {
                lock (_disableTokens)
                {
                    if (_disableTokens.Any())
                    {
                        // Returns without publishing any start or end event.
                        return;
                    }
                    // Cleared under the same lock as the token check, so a cancel left over from
                    // an earlier run does not stop this one.
                    _canceled = false;
                }
                IsCurrentSyncComplete = false;
                Bus.Publish(new SynchronizationStartedEvent(DateTime.UtcNow));
                // Steps run in table order; PlannedActivity and WorkoutRecord each appear twice,
                // so selecting either runs both of its commands, one after the other.
                foreach (var (part, step, type) in Steps.Where(s => (s.Part & parts) != 0))
                {
                    // Each step gets a freshly resolved command with this service's accessor.
                    var command = (Command)Accessor.Get(type);
                    command.Accessor = Accessor;
                    lock (_disableTokens)
                    {
                        if (_canceled)
                        {
                            // Ends the loop; the code after it still runs, resets the state and
                            // publishes the canceled event.
                            break;
                        }
                        _current = command;
                    }
                    // Set before the command starts, so the screens show the step while it runs.
                    State = part | step;
                    // Commands that do not report progress give null here, which the using block
                    // accepts; the subscription ends with the step, so its later progress is not
                    // forwarded.
                    using ((command as IIndicatesSyncProgress)?.Progress.Subscribe(e => OnProgress(part | step, e.Item)))
                    {
                        try
                        {
                            await command.ExecuteAsync();
                        }
                        catch (Exception ex)
                        {
                            // Any exception from a step, cancellation included, is logged and the
                            // loop moves on to the next step.
                            LogWriter.WriteLine($"{type.Name} failed: {ex}");
                        }
                    }
                }
                _current = null;
                State = S.None;
                IsCurrentSyncComplete = true;
                // Read without the lock; a cancel at any point during the run makes it end as
                // canceled.
                if (_canceled)
                {
                    Bus.Publish(new SynchronizationCanceledEvent(DateTime.UtcNow));
                }
                else
                {
                    Bus.Publish(new SynchronizationCompletedEvent(DateTime.UtcNow));
                }
            }
        }

        /// <summary>
        /// Stores the tagged progress before publishing it, so CurrentSyncProgress already matches
        /// when subscribers run.
        /// </summary>
        private void OnProgress(S state, ProgressInfo info)
        {
            CurrentSyncProgress = Tuple.Create(state, info);
            _syncProgress.OnNext(CurrentSyncProgress);
        }
    }
}
