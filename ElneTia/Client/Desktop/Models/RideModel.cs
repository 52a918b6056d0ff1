/*
 * Holds the state of a ride screen around a workout player: the selected trainer mode, the view
 * mode, ramp-test flags and the modes the connected trainer supports. Trainer mode flows both
 * ways. Changes to CurrentTrainerMode are debounced and pushed to the device controller, and modes
 * reported by the controller are written back into CurrentTrainerMode. Supported modes are read
 * from the first registered trainer device at construction and again whenever a trainer device
 * registration changes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Client.Desktop.Models
{
    public class RideModel : ReactiveObject
    {
        public RideModel(IWorkoutPlayer player)
        {
            if (player == null)
            {
                throw new ArgumentNullException(nameof(player));
            }

            Player = player;
            // Seeds the property from the controller before subscribing, so the WhenAnyValue below
            // starts from this value.
            CurrentTrainerMode = Player.DeviceController.TrainerMode;

            // Throttle waits until the mode has been stable for 500 ms, so rapid changes send only
            // the last one. WhenAnyValue also emits the current value, so the starting mode is
            // pushed back to the controller once after the delay. With no trainer device
            // registered, the change is dropped and the controller keeps its mode while the
            // property shows the new one.
            this.WhenAnyValue(m => m.CurrentTrainerMode).Throttle(TimeSpan.FromMilliseconds(500), RxApp.MainThreadScheduler)
                .Subscribe(m =>
                           {
                               var trainerDevice = Player.DeviceController.GetDevices<ITrainerDevice>().FirstOrDefault();
                               if (trainerDevice == null)
                               {
                                   return;
                               }

                               // Saves through the trainer mode manager before switching the
                               // controller's mode; the result of TrySaveTestMode is not checked.
                               Player.DeviceController.TrainerModeManager.TrySaveTestMode(m, trainerDevice);
                               Player.DeviceController.TrainerMode = m;
                           });

            // A mode reported by the controller updates CurrentTrainerMode, and a changed value
            // then passes through the throttled subscription above and is sent to the controller
            // 500 ms later.
            this.WhenAnyObservable(m => m.Player.DeviceController.TrainerModeChanged)
                .Subscribe(tm => { CurrentTrainerMode = tm; });

            // IsRampTest mirrors Player.IsRampTest, with change notices delivered on the main
            // thread scheduler.
            this.WhenAnyValue(m => m.Player.IsRampTest).ObserveOn(RxApp.MainThreadScheduler).ToProperty(this, vm => vm.IsRampTest, out _isRampTest);

            // Only registration changes whose second tuple item is a trainer device trigger a
            // refresh, and null tuples are filtered out.
            Player.DeviceController.DeviceRegistrationChanged
                .Where(tuple => tuple?.Item2 is ITrainerDevice)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { SetSupportedTrainerModes(); });

            SetSupportedTrainerModes();
        }

        public ITrainerMode CurrentTrainerMode
        {
            get { return _currentTrainerMode; }
            set { this.RaiseAndSetIfChanged(ref _currentTrainerMode, value); }
        }

        public bool IsClosing
        {
            get { return _isClosing; }
            set { this.RaiseAndSetIfChanged(ref _isClosing, value); }
        }

        public bool IsDiscarding
        {
            get { return _isDiscarding; }
            set { this.RaiseAndSetIfChanged(ref _isDiscarding, value); }
        }

        public bool IsInRampTestCooldown
        {
            get { return _isInRampTestCooldown; }
            set { this.RaiseAndSetIfChanged(ref _isInRampTestCooldown, value); }
        }

        public bool IsRampTestMainEffortFinished
        {
            get { return _isRampTestMainEffortFinished; }
            set { this.RaiseAndSetIfChanged(ref _isRampTestMainEffortFinished, value); }
        }

        public bool IsRampTest => _isRampTest.Value;

        public bool IsVideoAspectRatioWide
        {
            get { return _isVideoAspectRatioWide; }
            set { this.RaiseAndSetIfChanged(ref _isVideoAspectRatioWide, value); }
        }

        public RideViewMode Mode
        {
            get { return _mode; }
            // Remembers the mode that was active before switching into Minimal, so a caller can
            // return to it. Switching from mode A to Minimal stores A. Switching between other
            // modes, or setting the same value, leaves PreviousNonMinimalMode untouched.
            set
            {
                var previous = _mode;
                if (previous != this.RaiseAndSetIfChanged(ref _mode, value) &&
                    RideViewMode.Minimal == value)
                {
                    // Assigns the field directly, so no change notice is raised for
                    // PreviousNonMinimalMode here.
                    _previousNonMinimalMode = previous;
                }
            }
        }

        public RideViewMode PreviousNonMinimalMode
        {
            get { return _previousNonMinimalMode; }
            set { this.RaiseAndSetIfChanged(ref _previousNonMinimalMode, value); }
        }

        public IWorkoutPlayer Player { get; }

        public Shared.Services.Interfaces.Enums.TrainerMode[] SupportedTrainerModes
        {
            get { return _supportedTrainerModes; }
            private set { this.RaiseAndSetIfChanged(ref _supportedTrainerModes, value); }
        }

        /// <summary>
        /// Uses only the first trainer device. With no trainer registered, or a null
        /// SupportedModes, the list becomes an empty array rather than null.
        /// </summary>
        private void SetSupportedTrainerModes()
        {
            SupportedTrainerModes = Player.DeviceController.GetDevices<ITrainerDevice>().FirstOrDefault()?.SupportedModes
                                    ?? new Shared.Services.Interfaces.Enums.TrainerMode[0];
        }

        private ITrainerMode _currentTrainerMode;

        private bool _isClosing;

        private bool _isDiscarding;

        private bool _isInRampTestCooldown;

        private bool _isRampTestMainEffortFinished;

        private readonly ObservableAsPropertyHelper<bool> _isRampTest;

        /// <summary>
        /// Starts as true, so the video is treated as wide until set otherwise.
        /// </summary>
        private bool _isVideoAspectRatioWide = true;

        private RideViewMode _mode;
        private RideViewMode _previousNonMinimalMode;
        private Shared.Services.Interfaces.Enums.TrainerMode[] _supportedTrainerModes;
    }
}
