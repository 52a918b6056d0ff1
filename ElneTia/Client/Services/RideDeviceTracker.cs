/*
 * Links message-bus events about the active workout player to device power updates and sends one
 * tracked action per start.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.TrackedActions;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Records the name of the device that first reports power after each workout start.
    /// </summary>
    public class RideDeviceTracker
    {
        private readonly IActionTracker _actionTracker;
        private readonly IMessageBus _bus;
        private readonly Devices.Client.Interfaces.IDeviceController _deviceController;

        public RideDeviceTracker(IActionTracker actionTracker, IMessageBus bus, Devices.Client.Interfaces.IDeviceController deviceController)
        {
            _actionTracker = actionTracker;
            _bus = bus;
            _deviceController = deviceController;
        }

        public void InitializeRideDeviceTracker()
        {
            // StartWith(IsStarted) counts a player that is already running when it becomes active,
            // and Take(1) keeps only the first power update after each start. SelectMany keeps
            // following a player's starts after another player replaces it, and each call of this
            // method adds another subscription.
            _bus.OfType<ActiveWorkoutPlayerChangedEvent>()
                .Where(e => e.WorkoutPlayer != null)
                .SelectMany(e => e.WorkoutPlayer.WorkoutStarted.Select(_ => true).StartWith(e.WorkoutPlayer.IsStarted).Where(isStarted => isStarted))
                .SelectMany(_ => _deviceController.PowerUpdated.Take(1))
                .Subscribe(update => _actionTracker.Track(new RidePowerSourceManufacturer(update.Device.Name)));
        }
    }
}
