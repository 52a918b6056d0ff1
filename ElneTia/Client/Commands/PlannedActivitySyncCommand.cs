/*
 * Synchronizes planned activities in both directions, keyed by their Guid id as lower-case text.
 * Pulls go through the id-list and batch endpoints, each wrapped in RequireValid, while pushes PUT
 * each model directly without it. The sync data is wrapped so that pushing is allowed only for
 * activities that have no planned activity group id.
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
    class PlannedActivitySyncCommand : UpdatableSyncCommand<PlannedActivityModel, PlannedActivity, string>
    {
        /// <summary>
        /// Filter over the standard sync data. IsPushingAllowed returns false for any activity that
        /// has a PlannedActivityGroupId, so only ungrouped activities qualify for push.
        /// </summary>
        private class DoNotPushGroupedActivitiesSyncDataWrapper : DoNotPushSpecificEntitiesSyncDataWrapper<PlannedActivity>
        {
            public DoNotPushGroupedActivitiesSyncDataWrapper(List<PlannedActivity> local, SynchronizableUpdatableSyncData<PlannedActivity, string> data)
                : base(local, data)
            {
            }

            protected override bool IsPushingAllowed(PlannedActivity entity)
            {
                return !entity.PlannedActivityGroupId.HasValue;
            }
        }

        public PlannedActivitySyncCommand()
            : base(m => m.Id.ToString().ToLowerInvariant())
        {
        }

        protected override string Name => "Planned Activities";

        protected override bool AllowPush => true;

        protected override ISyncData<string> CreateSyncData(List<PlannedActivity> local, IDictionary<string, DateTime> server, string[] exclusions)
        {
            // The same local list is passed both to the wrapper and to the inner sync data it
            // wraps.
            return new DoNotPushGroupedActivitiesSyncDataWrapper(local, new SynchronizableUpdatableSyncData<PlannedActivity, string>(local, server, exclusions));
        }

        protected override Task<PlannedActivityModel[]> PullBatchAsync(string[] ids)
        {
            // Each string id is parsed back to a Guid. A malformed id throws FormatException
            // before the request is made.
            return RequireValid(() => ApiClientContext.PlannedActivities.GetBatchAsync(ids.Select(Guid.Parse).ToArray(), CancellationToken.None));
        }

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.PlannedActivities.GetIdsAsync(CancellationToken.None));
        }

        protected override Task<PlannedActivityModel> PushAsync(PlannedActivityModel model)
        {
            // Unlike the pull calls, this PUT is not wrapped in RequireValid.
            return ApiClientContext.PlannedActivities.PutAsync(model, CancellationToken.None);
        }
    }
}
