/*
 * Turns a sync comparison into key lists. Pull takes keys missing locally or newer on the server,
 * minus any changed locally, so local edits win; push takes keys missing on the server plus local
 * updates.
 */
using System.Linq;

namespace ElneTia.Client.Commands
{
	public static class SyncDataExtensions
	{
		/// <summary>
		/// With MissingOnLocal {3}, ServerUpdates {5, 7} and LocalUpdates {7}, the result is {3,
		/// 5}.
		/// </summary>
		public static TKey[] GetKeysToPull<TKey>(this ISyncData<TKey> data) => data.MissingOnLocal
		                                                                        .Union(data.ServerUpdates)
	                                                                            .Except(data.LocalUpdates)
		                                                                        .ToArray();

		public static TKey[] GetKeysToPush<TKey>(this ISyncData<TKey> data) => data.MissingOnServer
	                                                                            .Union(data.LocalUpdates)
		                                                                        .ToArray();
	}
}
