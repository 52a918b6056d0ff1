/*
 * Applies user actions on a recorded workout: discarding it, loading its ride data into interval
 * models, and resetting or saving its notes. Discard and SaveNotes save the WorkoutRecord and
 * commit the unit of work; SaveNotes then returns the synchronisation service's note sync task.
 * LoadData rebuilds the model's interval list from data read by RideLoader.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Services
{
    public class WorkoutRecordModelService : IWorkoutRecordModelService
    {
        public WorkoutRecordModelService(RideLoader rideLoader, ISynchronizationService synchronizationService, IUnitOfWork unitOfWork)
        {
            RideLoader = rideLoader??throw new ArgumentNullException(nameof(rideLoader));
            SynchronizationService = synchronizationService??throw new ArgumentNullException(nameof(synchronizationService));
            UnitOfWork = unitOfWork??throw new ArgumentNullException(nameof(unitOfWork));
        }

        public RideLoader RideLoader { get; }
        public ISynchronizationService SynchronizationService { get; }
        public IUnitOfWork UnitOfWork { get; }

        /// <summary>
        /// Discarding is a soft delete: the record stays stored, flagged deleted and queued for
        /// synchronisation.
        /// </summary>
        public void Discard(WorkoutRecordModel model)
        {
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            TrackingLastFileLogger.LastInstance?.WriteLine($"Marking WorkoutRecord Deleted. Id: {model.WorkoutRecord.Id}", GetType().Name);
            // SyncPending marks the change as still to be sent; the state is set back to
            // Unfinished in the same save.
            model.WorkoutRecord.IsDeleted = true;
            model.WorkoutRecord.SynchronizationState = SynchronizationState.SyncPending;
            model.WorkoutRecord.State = WorkoutRecordClientState.Unfinished;
            UnitOfWork.Save<WorkoutRecord, string>(model.WorkoutRecord);
            UnitOfWork.Commit();
        }

        public async Task<IWorkoutRecordData> LoadData(WorkoutRecordModel model)
        {
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            var data = await RideLoader.LoadAsync(model.WorkoutRecord);
            // Intervals are cleared before the null check, so a record with no loadable data ends
            // with an empty list instead of stale intervals.
            model.Intervals.Clear();

            if (data is null)
            {
                return data;
            }

            // Intervals are added in order of their Start value, whatever order the loader
            // returned them in.
            foreach (var i in from d in data.IntervalData orderby d.Start select d)
            {
                model.Intervals.Add(new IntervalModel(i));
            }
            return data;
        }

        public Task ResetNotes(WorkoutRecordModel model)
        {
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            // Copies the stored notes back over the model, dropping unsaved edits; there is no
            // asynchronous work, so a completed task is returned.
            model.Notes = model.WorkoutRecord.Notes;
            return Task.FromResult(true);
        }

        public Task SaveNotes(WorkoutRecordModel model)
        {
            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            model.WorkoutRecord.Notes = model.Notes;
            // The notes are saved and committed locally before the sync starts.
            UnitOfWork.Save<WorkoutRecord, string>(model.WorkoutRecord);
            UnitOfWork.Commit();
            // The returned task is the sync itself, so awaiting SaveNotes waits for
            // synchronisation to finish.
            return SynchronizationService.SyncNotes(model.WorkoutRecord);
        }
    }
}
