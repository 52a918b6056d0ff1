/*
 * Runs a sync driven by server id and timestamp lists. Initialize fetches that list, drops
 * excluded keys on both sides and builds SyncData from the local lookup. PullModels and
 * GetPushKeys then read SyncData, so Initialize must run first. Models are pulled in batches of
 * BatchSize through PullBatchAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
	[DataContract]
	public abstract class UpdatableSyncCommand<TModel, TEntity, TKey> : SyncCommand<TModel, TEntity, TKey> where TModel : class, new()
																										   where TEntity : class, IEntity<TKey>, IUpdatable
	{
		protected UpdatableSyncCommand(Func<TModel, TKey> getEntityId) : base(getEntityId) {}

		protected virtual int BatchSize => 50;
		protected ISyncData<TKey> SyncData { get; private set; }
		protected abstract Task<TModel[]> PullBatchAsync(TKey[] ids);
		protected abstract Task<UpdateModel[]> PullUpdateModelsAsync();

		/// <summary>
		/// Excluded keys are never deleted locally, even when they are absent from the server.
		/// </summary>
		protected override bool CanLocalDelete(TEntity entity) => !SyncData.Exclusions.Contains(entity.Id) && base.CanLocalDelete(entity);

		protected override ProgressInfo CreateProgressInfo(int complete, int total, string message)
		{
			var ret = base.CreateProgressInfo(complete, total, message);
			var inProgress = total - complete;

			// Caps the in-flight count at one batch: with total 120 and complete 100 it reports
			// 20, and with complete 0 it reports 50.
			ret.InProgress = inProgress > BatchSize ? BatchSize : inProgress;
			return ret;
		}

		/// <summary>
		/// The default comparison is pull-only, so GetKeysToPush yields nothing unless a subclass
		/// overrides this.
		/// </summary>
		protected virtual ISyncData<TKey> CreateSyncData(List<TEntity> local, IDictionary<TKey, DateTime> server, TKey[] exclusions) => new UpdatableSyncData<TKey>(local.ToDictionary(x => x.Id, x => x.Updated), server, exclusions);

		protected virtual TKey[] GetExcludedKeys() => new TKey[0];

		protected override Task<PullResult> PullModels()
		{
			var keys = SyncData.Server.Select(p => p.Key).ToArray();

			OnPulledKeys(keys);
			return Task.FromResult(new PullResult(FileLogWriter,
												  keys,
												  SyncData.GetKeysToPull(),
												  PullBatchAsync,
												  BatchSize));
		}

		protected override Task<TKey[]> GetPushKeys() => Task.FromResult(SyncData.GetKeysToPush());

		private static Func<UpdateModel, TKey> GetKeyFunction()
		{
			Func<UpdateModel, int> GetEntityIdFromInt = m => m.Id;
			Func<UpdateModel, string> GetEntityIdFromGuid = m => m.Guid.ToString();

			// Picks the extractor matching TKey through object casts: the int Id when TKey is int,
			// or the Guid as a string when TKey is string.
			return (object)GetEntityIdFromInt as Func<UpdateModel, TKey> ?? (object)GetEntityIdFromGuid as Func<UpdateModel, TKey>;
		}

		protected override async Task Initialize()
		{
			await base.Initialize();

			var server = await PullUpdateModelsAsync();
			var exclusions = GetExcludedKeys();
			var local = Lookup.Entities.Values.Where(x => !exclusions.Contains(x.Id))
			                  .ToList();

			var key = GetKeyFunction();
			var models = server.Where(x => !exclusions.Contains(key(x)))
			                   .ToDictionary(key, x => x.Updated);

			SyncData = CreateSyncData(local, models, exclusions);
		}
	}
}
