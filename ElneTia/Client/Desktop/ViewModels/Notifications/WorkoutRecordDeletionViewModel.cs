/*
 * Confirms deletion of a workout record. The Delete command is enabled only while a record is set.
 * It flags the record deleted, saves and commits it, and syncs it on a background task, returning
 * true after a short delay without waiting for that work.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using System.Reactive.Linq;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
    public class WorkoutRecordDeletionViewModel : ViewModel<WorkoutRecord>
    {
        public WorkoutRecordDeletionViewModel(IAccessor accessor)
            : base(accessor)
        {
            var canDelete = this.WhenAny(vm => vm.Model, m => m.Value != null);
            Delete = ReactiveCommand.CreateFromTask<bool>(DoDelete, canDelete);
        }

        public ReactiveCommand<Unit, bool> Delete { get; }

        private async Task<bool> DoDelete()
        {
            // The steps run in order: the record is flagged, saved and committed locally before
            // Sync is asked to push it.
            Task.Run(() =>
                {
                    LogWriter.WriteLine("Marking WorkoutRecord Deleted. Id: " + Model.Id, false);
                    Model.IsDeleted = true;
                    UnitOfWork.Save<WorkoutRecord, string>(Model);
                    UnitOfWork.Commit();
                    GetDependency<Client.Interfaces.IWorkoutRecordService>().Sync(Model, false);
                }).DoNotAwait(); //user decides to delete the created workout record - mask that the delete operation is processing in the background
            // The 200 ms delay only holds back the command's result; it is not tied to the
            // background task finishing.
            await Task.Delay(200);
            return true;
        }
    }
}
