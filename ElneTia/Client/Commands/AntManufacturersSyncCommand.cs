/*
 * Syncs ant manufacturer records through the generic updatable sync base, keyed by the model's
 * integer Id. Both the id list and each batch fetch go through RequireValid, so cancellation is
 * checked before and after every request.
 */
namespace ElneTia.Client.Commands
{
    using System.Threading.Tasks;
    using ElneTia.Client.Domain;
    using ElneTia.Model;

    internal class AntManufacturersSyncCommand : UpdatableSyncCommand<AntManufacturerModel, AntManufacturer, int>
    {
        public AntManufacturersSyncCommand() : base(m => m.Id)
        {
        }

        protected override string Name => "Ant Manufacturers";

        protected override Task<AntManufacturerModel[]> PullBatchAsync(int[] ids)
            => RequireValid(() => ApiClientContext.AntManufacturers.GetBatchAsync(ids));

        protected override Task<UpdateModel[]> PullUpdateModelsAsync()
            => RequireValid(() => ApiClientContext.AntManufacturers.GetIdsAsync());
    }
}
