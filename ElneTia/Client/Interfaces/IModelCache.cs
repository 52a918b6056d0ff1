/*
 * Loading contract for a cache: load, unload, and an observable loaded flag.
 */
using System;
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    public interface IModelCache
    {
        IObservable<bool> IsLoaded { get; }

        Task UnloadAsync();
        Task LoadAsync();
    }
}
