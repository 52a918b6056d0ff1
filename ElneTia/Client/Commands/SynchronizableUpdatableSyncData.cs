/*
 * Compares local entities that track a synchronization state against server timestamps, filling
 * both the pull-side and the push-side key arrays. Local changes are found from
 * SynchronizationState, while server changes come from the Updated timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Commands
{
	public class SynchronizableUpdatableSyncData<TEntity, TKey> : SyncData<TKey> where TEntity : class, IEntity<TKey>, IUpdatable, ISynchronizable
	{
		public SynchronizableUpdatableSyncData(List<TEntity> local, IDictionary<TKey, DateTime> server, TKey[] exclusions) : base(server, exclusions)
		{
			if (local == null) throw new ArgumentNullException(nameof(local));

			// ToDictionary throws if two local entities share an Id.
			var localAll = local.ToDictionary(x => x.Id, x => x.Updated);

			MissingOnLocal = Diff(server, localAll);
			MissingOnServer = DetermineMissingOnServer(local, server);
			// A new unsynchronized entity that is missing on the server is pushed once as missing,
			// not also as an update.
			LocalUpdates = DetermineLocalUpdates(local).Except(MissingOnServer)
													   .ToArray();
			ServerUpdates = DetermineUpdates(server, localAll).Except(MissingOnLocal)
															  .ToArray();
		}

		private static TKey[] DetermineLocalUpdates(IEnumerable<TEntity> local) => local.Where(x => x.SynchronizationState != SynchronizationState.Synchronized)
																						.Select(x => x.Id)
																						.OrderBy(x => x)
																						.ToArray();

		/// <summary>
		/// Only unsynchronized entities count here, so a synchronized local entity absent from the
		/// server is not pushed.
		/// </summary>
		private static TKey[] DetermineMissingOnServer(List<TEntity> local, IDictionary<TKey, DateTime> server) => Diff(local.Where(x => x.SynchronizationState != SynchronizationState.Synchronized)
			                                                                                                                    .ToDictionary(x => x.Id, x => x.Updated), server);
	}
}
