using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Holds the one open player: the player factory opens each new one, and the ride is on until
    /// the player completes, is discarded or is closed. Each change is also published on the bus.
    /// </summary>
    public class RideService : IRideService
    {
        private readonly IMessageBus _bus;
        private readonly IAccessor _accessor;
        private readonly BehaviorSubject<IWorkoutPlayer> _currentPlayer = new BehaviorSubject<IWorkoutPlayer>(null);
        private readonly Subject<bool> _isRidingChanged = new Subject<bool>();

        public RideService(IMessageBus bus, IAccessor accessor)
        {
            _bus = bus ?? throw new ArgumentNullException(nameof(bus));
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

            _currentPlayer
                .Select(p => p == null
                    ? Observable.Return(false)
                    : p.WorkoutCompleted.Select(_ => false).Merge(p.WorkoutDiscarded.Select(_ => false)).StartWith(true))
                .Switch()
                .DistinctUntilChanged()
                .Subscribe(isRiding =>
                {
                    IsRiding = isRiding;
                    _isRidingChanged.OnNext(isRiding);
                });
        }

        public IObservable<IWorkoutPlayer> CurrentPlayer => _currentPlayer;

        public IWorkoutPlayer Current => _currentPlayer.Value;

        public bool IsRiding { get; private set; }

        public IObservable<bool> IsRidingChanged => _isRidingChanged;

        /// <summary>
        /// Hands this service to every ride listener, then closes each player whose ride ends.
        /// </summary>
        public void Initialize()
        {
            foreach (var listener in _accessor.GetAll<IRideServiceListener>())
            {
                listener.Initialize(this);
            }

            // A ride that is saved or discarded is over: its player is closed, which hands back what
            // the ride held (the sync listener's disable token; a completed ride hands it back while
            // completing). Subscribed after the listeners, so they see the ride end before the close.
            _currentPlayer.Select(p => p?.WorkoutDiscarded.Merge(p.WorkoutCompleted) ?? Observable.Never<object>()).Switch()
                .Subscribe(_ => CloseCurrentPlayer());
        }

        public void Open(IWorkoutPlayer player, string workoutRecordGuid)
        {
            CloseCurrentPlayer();
            _currentPlayer.OnNext(player);
            _bus.Publish(new ActiveWorkoutPlayerChangedEvent(player, workoutRecordGuid));
        }

        public Task CloseCurrentPlayer()
        {
            var player = _currentPlayer.Value;
            if (player != null)
            {
                _currentPlayer.OnNext(null);
                _bus.Publish(new ActiveWorkoutPlayerChangedEvent(null, null));
                player.Dispose();
            }

            return Task.FromResult(true);
        }
    }
}
