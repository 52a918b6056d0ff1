/*
 * Syncs workout tags, keyed by integer Id, through the UpdatableSyncCommand base. It provides only
 * the server calls for the Id list and for batches of tags, both wrapped in RequireValid, with
 * requests that cannot be canceled.
 */
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
    [DataContract]
    internal class WorkoutTagSyncCommand : UpdatableSyncCommand<WorkoutTagModel, Domain.WorkoutTag, int>
    {
        public WorkoutTagSyncCommand() : base(m => m.Id)
        {
        }
        
        protected override string Name => "Workout Tags";

        protected override Task<WorkoutTagModel[]> PullBatchAsync(int[] ids)
        {
            return RequireValid(() => ApiClientContext.WorkoutTags.GetBatchAsync(ids, CancellationToken.None));
        }

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.WorkoutTags.GetIdsAsync(CancellationToken.None));
        }
    }
}
