/*
 * Synchronizes trainers through the timestamp-driven flow of UpdatableSyncCommand, keyed by each
 * model's TrainerId, fetching the id list and batches of trainer models from the trainers API
 * endpoint.
 */
using System.Threading.Tasks;
using System.Runtime.Serialization;
using ElneTia.Model;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Commands
{
	[DataContract]
	class TrainerSyncCommand : UpdatableSyncCommand<TrainerModel, Trainer, int>
	{
		public TrainerSyncCommand() : base(m => m.TrainerId) {}

		protected override string Name => "Trainers";
		protected override Task<TrainerModel[]> PullBatchAsync(int[] ids) => RequireValid(() => ApiClientContext.Trainers.GetBatchAsync(ids));
		protected override Task<UpdateModel[]> PullUpdateModelsAsync() => RequireValid(() => ApiClientContext.Trainers.GetIdsAsync());
	}
}
