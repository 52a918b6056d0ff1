/*
 * Nothing is tracked until InitializeClientSettingsTracker subscribes to the message bus; the
 * constructor only stores its dependencies. Each active-workout-player change with a non-null
 * player is turned into that player's start signals, and each signal reads the device controller's
 * current settings and passes them to the action tracker. Trainer mode and PowerMatch are checked
 * separately, so either one can be tracked without the other.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Shared.Services.TrackedActions;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Records the trainer mode and the PowerMatch setting each time a workout starts.
    /// </summary>
    public class ClientSettingsTracker
    {
        private readonly IActionTracker _actionTracker;
        private readonly IMessageBus _bus;
        private readonly Devices.Client.Interfaces.IDeviceController _deviceController;

        public ClientSettingsTracker(IActionTracker actionTracker, IMessageBus bus, Devices.Client.Interfaces.IDeviceController deviceController)
        {
            _actionTracker = actionTracker;
            _bus = bus;
            _deviceController = deviceController;
        }

        public void InitializeClientSettingsTracker()
        {
            // StartWith(IsStarted) covers a player that is already started when its change event
            // arrives. The Where then keeps only true values, so a player that has not started
            // waits for WorkoutStarted instead.
            _bus.OfType<ActiveWorkoutPlayerChangedEvent>()
                .Where(e => e.WorkoutPlayer != null)
                .SelectMany(e => e.WorkoutPlayer.WorkoutStarted.Select(_ => true).StartWith(e.WorkoutPlayer.IsStarted).Where(isStarted => isStarted))
                .Subscribe(_ =>
                {
                    // Trainer mode is tracked only when the controller reports that it is
                    // available.
                    if (_deviceController.IsTrainerModeAvailable)
                    {
                        var trainerMode = _deviceController.TrainerMode.ToTrainerMode();
                        _actionTracker.Track(new ClientSettingTrainerMode(trainerMode.ToString()));
                    }
                    // The setting is read fresh at each start rather than cached, so a change
                    // between workouts is reflected.
                    var powermatchSetting = _deviceController.GetCurrentPowermatchSetting();
                    // With no PowerMatch setting, nothing is tracked.
                    if (powermatchSetting.HasValue)
                    {
                        _actionTracker.Track(new ClientSettingsPowerMatch(powermatchSetting.Value.ToString()));
                    }
                });
        }
    }
}
