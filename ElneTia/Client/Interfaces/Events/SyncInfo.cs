/*
 * Read-only result of a synchronization: the added, changed and removed items plus a timestamp.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Client.Interfaces.Events
{
    public class SyncInfo<T>
    {
        public SyncInfo(System.DateTime timestamp, IEnumerable<T> added, IEnumerable<T> changed, IEnumerable<T> removed)
        {
            // Null sequences become empty arrays, and ToArray copies each input, so later changes
            // to the source are not seen here.
            Added = (added ?? Enumerable.Empty<T>()).ToArray();
            Changed = (changed ?? Enumerable.Empty<T>()).ToArray();
            Removed = (removed ?? Enumerable.Empty<T>()).ToArray();
            Timestamp = timestamp;
        }

        public T[] Added { get; }

        public T[] Changed { get; }

        public T[] Removed { get; }

        public System.DateTime Timestamp { get; }
    }
}
