/*
 * Exposes synchronization progress as an observable stream of progress events.
 */
using System;

namespace ElneTia.Client.Services
{
    public interface IIndicatesSyncProgress
    {
        IObservable<ElneTia.Client.Interfaces.Events.SyncProgressEvent> Progress { get; }
    }
}
