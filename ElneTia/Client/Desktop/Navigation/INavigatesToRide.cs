/*
 * Internal contract for navigation types that expose a file store.
 */
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Navigation {
    internal interface INavigatesToRide {
        IFileStore FileStore { get; }
    }
}
