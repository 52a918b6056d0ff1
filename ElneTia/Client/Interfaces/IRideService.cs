using System;
using System.Threading.Tasks;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// The central rendezvous point between a currently riding athlete and the rest of the application.
    /// </summary>
    public interface IRideService
    {
        /// <summary>
        /// The player for the current ride, if any.
        /// <para>
        /// When a new player is started, an Observable of the new IWorkoutPlayer will be emitted. If a player is
        /// stopped/closed, null is emitted.
        /// </para>
        /// </summary>
        IObservable<IWorkoutPlayer> CurrentPlayer { get; }

        /// <summary>
        /// Indicates whether this instance is currently riding.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is riding; otherwise, <c>false</c>.
        /// </value>
        bool IsRiding { get; }

        /// <summary>
        /// Notification of IsRiding state changes.
        /// </summary>
        IObservable<bool> IsRidingChanged { get; }

        /// <summary>
        /// Closes the current player. Useful when the device is disconnected.
        /// </summary>
        Task CloseCurrentPlayer();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();
    }
}
