/*
 * Syncs device detail records through the generic updatable sync base, keyed by integer Id. Both
 * API calls are wrapped in RequireValid so cancellation is checked around each request.
 */
namespace ElneTia.Client.Commands
{
    using System.Threading.Tasks;

    using ElneTia.Client.Domain;
    using ElneTia.Model;

    internal class DeviceDetailSyncCommand : UpdatableSyncCommand<DeviceDetailModel, DeviceDetail, int>
    {
        public DeviceDetailSyncCommand() : base(m => m.Id)
        {
        }

        protected override string Name => $"Device Details";

        protected override Task<DeviceDetailModel[]> PullBatchAsync(int[] ids)
            => RequireValid(() => ApiClientContext.DeviceDetails.GetBatchAsync(ids));

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
            => RequireValid(() => ApiClientContext.DeviceDetails.GetIdsAsync());
    }
}
