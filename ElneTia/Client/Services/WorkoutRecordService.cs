/*
 * Deletes and re-syncs workout records by coordinating the local unit of work with server commands
 * run through the synchronization service. Delete marks the record deleted and commits it locally,
 * then asks the server to delete it, and removes the local row only if that call succeeds. Sync
 * picks a fetch-latest command for outside rides and an individual sync command for other rides,
 * can rerun ride processing first, and runs the command under the shared sync lock. Commands are
 * created per call through the injected factories.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using ElneTia.Client.Commands;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Messages;
using ElneTia.Interfaces;
using ElneTia.Model.V3;

namespace ElneTia.Client.Services
{
    public class WorkoutRecordFileReadResult
    {
        public WorkoutRecordFileData Data { get; set; }
        public bool ShouldWriteCourseIntervalData { get; set; }
    }

    public class WorkoutRecordService : IWorkoutRecordService
    {
        readonly IMessageBus _bus;
        readonly IUnitOfWork _unitOfWork;
        readonly ISynchronizationService _synchronizationService;
        readonly RideProcessor _rideProcessor;
        readonly Func<WorkoutRecordIndividualSyncCommand> _individualSyncCommandFactory;
        readonly Func<WorkoutRecordGetLatestCommand> _getLatestCommandFactory;
        readonly Func<WorkoutRecordDeleteOnServerOnlyCommand> _deleteOnServerCommandFactory;

        /// <summary>
        /// The four service dependencies are null-checked, but the three command factories are not;
        /// the factories are only called when Delete or Sync runs.
        /// </summary>
        public WorkoutRecordService([NotNull] IMessageBus bus, [NotNull] IUnitOfWork unitOfWork, [NotNull] ISynchronizationService synchronizationService, [NotNull] RideProcessor rideProcessor,
                                    Func<WorkoutRecordIndividualSyncCommand> individualSyncCommandFactory, Func<WorkoutRecordGetLatestCommand> getLatestCommandFactory, Func<WorkoutRecordDeleteOnServerOnlyCommand> deleteOnServerCommandFactory)
        {
            if (bus == null) throw new ArgumentNullException("bus");
            if (unitOfWork == null) throw new ArgumentNullException("unitOfWork");
            if (synchronizationService == null) throw new ArgumentNullException("synchronizationService");
            if (rideProcessor == null) throw new ArgumentNullException("rideProcessor");

            _bus = bus;
            _unitOfWork = unitOfWork;
            _synchronizationService = synchronizationService;
            _rideProcessor = rideProcessor;
            _individualSyncCommandFactory = individualSyncCommandFactory;
            _getLatestCommandFactory = getLatestCommandFactory;
            _deleteOnServerCommandFactory = deleteOnServerCommandFactory;
        }

        public async Task Delete(WorkoutRecord workoutRecord)
        {
            TrackingLastFileLogger.Log(string.Join("\t", "Marking for deletion", workoutRecord.Id), GetType().Name, false);
            // The object is marked as deleted, but not removed from DB immediately;
            // it is only removed once the DELETE on the server has succeeded
            workoutRecord.IsDeleted = true;
            workoutRecord.Updated = DateTime.Now;
            // Subscribers are notified before the save, while the record already carries IsDeleted
            // and the new Updated time.
            _bus.Publish(new PreviewEntityDeleteMessage<WorkoutRecord>(workoutRecord));
            _unitOfWork.Save<WorkoutRecord, string>(workoutRecord);
            _unitOfWork.Commit();
            // Server failures are logged and swallowed: the method returns normally and the record
            // stays in the database marked deleted.
            try
            {
                var command = _deleteOnServerCommandFactory();
                command.Entity = workoutRecord;
                await _synchronizationService.Execute(command);
            }
            catch (Exception ex)
            {
                TrackingLastFileLogger.Log($"Exception while deleting WorkoutRecord on server: {ex}", GetType().Name, true);
                return;
            }
            // Reached only after the server delete completes without throwing.
            _unitOfWork.Delete<WorkoutRecord>(workoutRecord);
            _unitOfWork.Commit();
        }

        public async Task Sync(WorkoutRecord workoutRecord, bool reprocess = false)
        {
            TrackingLastFileLogger.Log(string.Join("\t", "Workout re-syncing", workoutRecord.Id), GetType().Name, false);
            Command syncCommand;
            // Outside records fetch the latest server copy; other records can be reprocessed
            // locally first and are then sent with an individual sync command.
            if (workoutRecord.IsOutside)
            {
                var command = _getLatestCommandFactory();
                command.Entity = workoutRecord;
                syncCommand = command;
            }
            else
            {
                if (reprocess)
                {
                    // Reprocessing runs before the command is built and outside the sync lock.
                    _rideProcessor.Process(workoutRecord, true);
                }
                var command = _individualSyncCommandFactory();
                command.Entity = workoutRecord;
                syncCommand = command;
            }
            // Take the sync lock to prevent auto-syncing from causing concurrency issues
            // with other Command objects executing at once
            using (await SyncCommand<WorkoutRecordModel, WorkoutRecord, string>.AsyncLock())
            {
                await _synchronizationService.Execute(syncCommand);
                // The five-second wait happens while the lock is still held, so other sync
                // commands waiting on this lock are held back for at least that long after each
                // Sync.
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }
    }
}
