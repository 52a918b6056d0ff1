/*
 * Bulk-syncs the member's workout records against the server through the UpdatableSyncCommand
 * base. Record keys are strings, and the server's Ids are lowercased invariantly to form them. The
 * local set is limited to records of the current member. Any record that is not in the Stable
 * state is both excluded from the sync keys and refused by PermitAdapt. Pulls run in batches of
 * 20, pushes are allowed, and deletes and pushes go through RequireValid with requests that cannot
 * be canceled.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Model;
using ElneTia.Model.V3;
using Guid = System.Guid;

namespace ElneTia.Client.Commands
{
    [DataContract]
    internal class WorkoutRecordSyncCommand : UpdatableSyncCommand<WorkoutRecordModel, WorkoutRecord, string>
    {
        public WorkoutRecordSyncCommand() : base(m => m.Id.ToString().ToLowerInvariant())
        {
        }

        protected override bool AllowPush => true;
        protected override int BatchSize => 20;
        protected override string Name => "Career Workouts";

        protected override ISyncData<string> CreateSyncData(System.Collections.Generic.List<WorkoutRecord> local, System.Collections.Generic.IDictionary<string, DateTime> server, string[] exclusions)
        {
            return new SynchronizableUpdatableSyncData<WorkoutRecord, string>(local, server, exclusions);
        }

        protected override Task DeleteAsync(WorkoutRecord entity)
        {
            Log("Pushing Delete. Id: " + entity.Id, false);
            // Guid.Parse throws when a local Id is not a GUID, so such a record fails here before
            // any request is sent.
            return RequireValid(() => ApiClientContext.WorkoutRecords.DeleteAsync(Guid.Parse(entity.Id), CancellationToken.None));
        }

        protected override WorkoutRecord[] GetExistingEntities() => UnitOfWork.Query<WorkoutRecord>().Where(x =>x.MemberId == Member.Id).ToArray();

        /// <summary>
        /// Records in any client state other than Stable are excluded, so pending local work is not
        /// overwritten by a pull.
        /// </summary>
        protected override string[] GetExcludedKeys()
        {
            return Lookup.Entities.Values.Where(x => x.State != WorkoutRecordClientState.Stable).Select(x => x.Id).ToArray();
        }

        protected override Task<WorkoutRecordModel[]> PullBatchAsync(string[] ids)
        {
            return RequireValid(() => ApiClientContext.WorkoutRecords.GetBatchAsync(ids.Select(Guid.Parse).ToArray(), CancellationToken.None));
        }
        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.WorkoutRecords.GetIdsAsync(CancellationToken.None));
        }
        protected override async Task<WorkoutRecordModel> PushAsync(WorkoutRecordModel model)
        {
            var result = await RequireValid(() => ApiClientContext.WorkoutRecords.PutAsync(model, CancellationToken.None));

            // The server's Updated value is written onto the model that was sent, and that model
            // is returned.
            model.Updated = result.Updated;
            return model;
        }

        protected override bool PermitAdapt(WorkoutRecordModel model, WorkoutRecord entity)
        {
            // The state check runs first, so a record with pending local work is never
            // overwritten, whatever the base check decides.
            return entity.State == WorkoutRecordClientState.Stable && base.PermitAdapt(model, entity);
        }
    }
}
