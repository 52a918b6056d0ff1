/*
 * Syncs a single workout record through the IndividualSyncCommand base, which receives the delete
 * and push calls defined here. A record can be pushed only when it is not an outside record and
 * its data file exists in the file store.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Model.V3;

namespace ElneTia.Client.Commands
{
    [DataContract]
    public class WorkoutRecordIndividualSyncCommand : IndividualSyncCommand<WorkoutRecord, string, WorkoutRecordModel>
    {
        private IFileStore _fileStore;

        public WorkoutRecordIndividualSyncCommand(IAccessor accessor)
        {
            Accessor = accessor;
        }
        
        /// <summary>
        /// The file store is looked up on first use and cached for the rest of the command's life.
        /// </summary>
        public IFileStore FileStore => _fileStore ?? (_fileStore = this.GetDependency<IFileStore>());

        protected override async Task ExecuteInternalAsync()
        {
            // The null check runs before the base sync so that CanPush and the API calls never
            // read a null Entity.
            if (Entity == null) { throw new ArgumentNullException(nameof(Entity)); }

            await base.ExecuteInternalAsync();
        }

        protected override bool CanPush => !Entity.IsOutside && FileStore.FileExists(Entity.GetDataFileId());
        
        protected override Task DeleteAsync()
        {
            return ApiClientContext.WorkoutRecords.DeleteAsync(Guid.Parse(Entity.Id), CancellationToken.None);
        }
        
        protected override async Task<WorkoutRecordModel> PushAsync(WorkoutRecordModel model)
        {
            // The request cannot be canceled. Only the server's Updated value is copied back, and
            // the model that was sent is returned.
            var result = await ApiClientContext.WorkoutRecords.PutAsync(model, CancellationToken.None);

            model.Updated = result.Updated;
            return model;
        }
    }
}
