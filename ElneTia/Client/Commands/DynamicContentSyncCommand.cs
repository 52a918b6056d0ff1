/*
 * Syncs dynamic content records through the generic updatable sync base, keyed by integer Id. Both
 * API calls are wrapped in RequireValid so cancellation is checked before and after each request.
 */
namespace ElneTia.Client.Commands
{
    using System.Threading.Tasks;

    using ElneTia.Client.Domain;
    using ElneTia.Model;

    internal class DynamicContentSyncCommand : UpdatableSyncCommand<DynamicContentModel, DynamicContent, int>
    {
        public DynamicContentSyncCommand() : base(m => m.Id)
        {
        }

        protected override string Name => $"Dynamic Content";

        protected override Task<DynamicContentModel[]> PullBatchAsync(int[] ids)
            => RequireValid(() => ApiClientContext.DynamicContents.GetBatchAsync(ids));

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
            => RequireValid(() => ApiClientContext.DynamicContents.GetIdsAsync());
    }
}
