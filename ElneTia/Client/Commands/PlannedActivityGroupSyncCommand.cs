/*
 * Synchronizes planned activity groups in both directions, keying models by their Guid id as
 * lower-case text. Local entities are limited to the current member's groups. Server models are
 * pulled in batches of twenty ids, and pushes post each group model. The sync data is the
 * synchronizable updatable variant, built from the local list, the server update times and the
 * excluded ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model;
using ElneTia.Model.V1;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class PlannedActivityGroupSyncCommand : UpdatableSyncCommand<PlannedActivityGroupModel, PlannedActivityGroup, string>
    {
        public PlannedActivityGroupSyncCommand()
            : base(m => m.Id.ToString().ToLowerInvariant())
        {
        }

        protected override bool AllowPush => true;

        protected override int BatchSize => 20;

        protected override string Name => "Planned Activity Groups";

        protected override ISyncData<string> CreateSyncData(List<PlannedActivityGroup> local, IDictionary<string, DateTime> server, string[] exclusions)
        {
            return new SynchronizableUpdatableSyncData<PlannedActivityGroup, string>(local, server, exclusions);
        }

        protected override PlannedActivityGroup[] GetExistingEntities() => UnitOfWork.Query<PlannedActivityGroup>().Where(x => x.MemberId == Member.Id).ToArray();

        protected override Task<PlannedActivityGroupModel[]> PullBatchAsync(string[] ids)
        {
            // Ids are held as strings, so each is parsed back to a Guid. A malformed id throws
            // FormatException while the array is built, before the request is made.
            return RequireValid(() => ApiClientContext.PlannedActivityGroups.GetBatchAsync(ids.Select(Guid.Parse).ToArray(), CancellationToken.None));
        }

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.PlannedActivityGroups.GetIdsAsync(CancellationToken.None));
        }

        /// <summary>
        /// Posts the group model and returns the server's reply through RequireValid.
        /// </summary>
        protected override Task<PlannedActivityGroupModel> PushAsync(PlannedActivityGroupModel model)
        {
            return RequireValid(() => ApiClientContext.PlannedActivityGroups.PostAsync(model, CancellationToken.None));
        }
    }
}
