/*
 * Supplies plan-specific calls to the generic updatable sync: update models come from the plans id
 * endpoint, plans are fetched in batches by id, and deleting a plan locally also clears its
 * workouts and weeks.
 */
using System.Reactive;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
    [DataContract]
    internal class PlanSyncCommand : UpdatableSyncCommand<PlanModel, Plan, int>
    {
        public PlanSyncCommand()
            : base(m => m.Id)
        {
        }

        protected override string Name => "Plans";

        protected override Task<PlanModel[]> PullBatchAsync(int[] ids)
        {
            return RequireValid(() => ApiClientContext.Plans.GetBatchAsync(ids));
        }

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.Plans.GetIdsAsync());
        }

        protected override void LocalDelete(Plan entity)
        {
            base.LocalDelete(entity);

            // Removes child rows keyed by this plan's id, so no workouts or weeks are left
            // pointing at a deleted plan.
            UnitOfWork.DeleteAll((PlanWorkout x) => x.PlanId == entity.Id);
            UnitOfWork.DeleteAll((PlanWeek x) => x.PlanId == entity.Id);
        }
    }
}
