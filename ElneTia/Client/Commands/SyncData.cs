/*
 * Holds the result of comparing local and server keys for one sync. Subclasses fill the four key
 * arrays in their constructors using Diff and DetermineUpdates, and SyncDataExtensions turns them
 * into pull and push lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Client.Commands
{
	public abstract class SyncData<TKey> : ISyncData<TKey>
	{
		#region Constructors

		protected SyncData(IDictionary<TKey, DateTime> server, TKey[] exclusions)
		{
			Exclusions = exclusions ?? throw new ArgumentNullException(nameof(exclusions));
			Server = server ?? throw new ArgumentNullException(nameof(server));

			// All four arrays start as one shared empty array, so a subclass that sets only some
			// of them leaves the rest empty rather than null.
			MissingOnServer = ServerUpdates = new TKey[0];
			MissingOnLocal = LocalUpdates = MissingOnServer;
		}

		#endregion
		#region Properties

		public TKey[] Exclusions { get; }
		public TKey[] LocalUpdates { get; protected set; }
		public TKey[] MissingOnLocal { get; protected set; }
		public TKey[] MissingOnServer { get; protected set; }
		public IDictionary<TKey, DateTime> Server { get; }
		public TKey[] ServerUpdates { get; protected set; }

		#endregion
		#region Methods

		/// <summary>
		/// Keeps keys present in both maps whose slave timestamp is strictly older than master's,
		/// so equal times are not updates.
		/// </summary>
		protected static TKey[] DetermineUpdates(IDictionary<TKey, DateTime> master, IDictionary<TKey, DateTime> slave) => master.Where(p => slave.ContainsKey(p.Key) && slave[p.Key] < p.Value)
																																 .Select(x => x.Key)
																																 .ToArray();

		/// <summary>
		/// Keeps keys of master that slave lacks entirely, whatever their timestamps.
		/// </summary>
		protected static TKey[] Diff(IDictionary<TKey, DateTime> master, IDictionary<TKey, DateTime> slave) => master.Where(p => !slave.ContainsKey(p.Key))
																													.Select(x => x.Key)
																													.ToArray();

		#endregion
	}
}
