using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Repositories
{
    /// <summary>
    /// Holds the ride model of the ride in progress: each new player gets a new one, which becomes
    /// Current.
    /// </summary>
    public class RideModelCache : ReactiveObject, IRideModelCache
    {
        private RideModel _current;

        public RideModel Current
        {
            get => _current;
            private set => this.RaiseAndSetIfChanged(ref _current, value);
        }

        public RideModel CreateFor(IWorkoutPlayer player)
        {
            return Current = new RideModel(player);
        }
    }
}
