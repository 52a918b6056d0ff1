using System;
using System.Reactive.Linq;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop.Repositories
{
    /// <summary>
    /// Holds the ride model of the ride in progress: each new player gets a new one, which becomes
    /// Current, and it is dropped when the ride service closes its player.
    /// </summary>
    public class RideModelCache : ReactiveObject, IRideModelCache
    {
        private RideModel _current;

        public RideModelCache(IRideService rideService)
        {
            rideService.CurrentPlayer.Where(player => player != Current?.Player).Subscribe(_ => Current = null);
        }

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
