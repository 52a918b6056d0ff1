/*
 * Groups keys by how local and server copies differ, plus a timestamp for each server key.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Client.Commands
{
    public interface ISyncData<TKey>
    {
        TKey[] Exclusions { get; }
        TKey[] LocalUpdates { get; }
        TKey[] MissingOnLocal { get; }
        TKey[] MissingOnServer { get; }
        IDictionary<TKey, DateTime> Server { get; }
        TKey[] ServerUpdates { get; }
    }
}
