/*
 * Pulls plan categories from the server, keyed by their integer Id. The id list with update info
 * comes from GetIdsAsync, and batches of ids are fetched through GetBatchAsync. Both calls are
 * wrapped in RequireValid and use CancellationToken.None.
 */
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class PlanCategorySyncCommand : UpdatableSyncCommand<PlanCategoryModel, PlanCategory, int>
    {
        public PlanCategorySyncCommand()
            : base(m => m.Id)
        {
        }

        protected override string Name => "Plan Categories";

        protected override Task<PlanCategoryModel[]> PullBatchAsync(int[] ids)
        {
            return RequireValid(() => ApiClientContext.PlanCategories.GetBatchAsync(ids, CancellationToken.None));
        }

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
        {
            return RequireValid(() => ApiClientContext.PlanCategories.GetIdsAsync(CancellationToken.None));
        }
    }
}
