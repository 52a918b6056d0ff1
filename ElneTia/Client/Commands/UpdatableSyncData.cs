/*
 * Pull-only comparison: it fills MissingOnLocal and ServerUpdates from timestamps and leaves
 * MissingOnServer and LocalUpdates as the base's empty arrays, so nothing is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Client.Commands
{
	public class UpdatableSyncData<TKey> : SyncData<TKey>
	{
		public UpdatableSyncData(IDictionary<TKey, DateTime> local, IDictionary<TKey, DateTime> server, TKey[] exclusions) : base(server, exclusions)
		{
			if (local == null) throw new ArgumentNullException(nameof(local));

			MissingOnLocal = Diff(server, local);
            ServerUpdates = SyncData<TKey>.DetermineUpdates(server, local)
                                          .Except(MissingOnLocal)
				                          .ToArray();
		}
	}
}
