/*
 * Keeps a ride screen's device indicators in step with the device service. Each connecting,
 * connected, disconnected or interrupted event is moved onto the UI scheduler and triggers Update.
 * Update rebuilds a per-category snapshot from the service's connected, connecting and interrupted
 * lists and writes six nullable flags. A flag is null when no device of its category is known,
 * false when such devices are only connecting or interrupted, and true when at least one is
 * connected. IsAnythingAvailable is derived from the six flags and becomes true as soon as any one
 * of them is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class RideDevicesViewModel : ViewModel<object>
    {
        private readonly ObservableAsPropertyHelper<bool> _isAnythingAvailable;
        private bool? _isCadenceConnected;
        private bool? _isHeartRateConnected;
        private bool? _isPowerConnected;
        private bool? _isSpeedConnected;
        private bool? _isSpeedCadenceConnected;
        private bool? _isTrainerConnected;

        public RideDevicesViewModel(IAccessor accessor, IDeviceService deviceService) : base(accessor)
        {
            if (deviceService == null)
            {
                throw new ArgumentNullException(nameof(deviceService));
            }

            DeviceService = deviceService;

            // ObserveOn makes Update, and with it every property change notification, run on the
            // UI thread, whatever thread the service raises its events on.
            DeviceService.DeviceConnecting
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Update())
                .RegisterWith(this);

            DeviceService.DeviceConnected
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Update())
                .RegisterWith(this);

            DeviceService.DeviceDisconnected
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Update())
                .RegisterWith(this);

            DeviceService.DeviceInterrupted
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Update())
                .RegisterWith(this);

            // The `== true` tests treat null (no device) and false (not yet connected) alike, so
            // IsAnythingAvailable is true only when some category has a connected device.
            this.WhenAnyValue(
                    vm => vm.IsCadenceConnected,
                    vm => vm.IsHeartRateConnected,
                    vm => vm.IsPowerConnected,
                    vm => vm.IsSpeedConnected,
                    vm => vm.IsSpeedCadenceConnected,
                    vm => vm.IsTrainerConnected,
                    (x, y, z, a, b, c) => x == true || y == true || z == true || a == true || b == true || c == true)
                .ToProperty(this, vm => vm.IsAnythingAvailable, out _isAnythingAvailable)
                .RegisterWith(this);

            // Seeds the flags from the service's current lists, because devices that were already
            // known before construction raise no further event.
            Update();
        }

        public bool IsAnythingAvailable => _isAnythingAvailable.Value;

        public bool? IsCadenceConnected
        {
            get => _isCadenceConnected;

            private set => this.RaiseAndSetIfChanged(ref _isCadenceConnected, value);
        }

        public bool? IsHeartRateConnected
        {
            get => _isHeartRateConnected;

            private set => this.RaiseAndSetIfChanged(ref _isHeartRateConnected, value);
        }

        public bool? IsPowerConnected
        {
            get => _isPowerConnected;

            private set => this.RaiseAndSetIfChanged(ref _isPowerConnected, value);
        }

        public bool? IsSpeedCadenceConnected
        {
            get => _isSpeedCadenceConnected;
            
            private set => this.RaiseAndSetIfChanged(ref _isSpeedCadenceConnected, value);
        }

        public bool? IsSpeedConnected
        {
            get => _isSpeedConnected;

            private set => this.RaiseAndSetIfChanged(ref _isSpeedConnected, value);
        }

        public bool? IsTrainerConnected
        {
            get => _isTrainerConnected;

            private set => this.RaiseAndSetIfChanged(ref _isTrainerConnected, value);
        }

        private IDeviceService DeviceService { get; }

        /// <summary>
        /// Returns one entry per category seen among devices that have DeviceInformation, mapped to
        /// true if any entry in that category is connected. Union drops entries that are equal in
        /// all four fields, since anonymous types compare by value, and the grouping would merge
        /// them anyway. Example: one connected heart rate strap and one interrupted strap give
        /// HeartRate → true.
        /// </summary>
        private Dictionary<DeviceCategory, bool> TakeStatusSnapshot()
        {
            var items = DeviceService.ConnectedDevices.Where(d => d.DeviceInformation != null).Select(d => new
            {
                d.DeviceInformation.DeviceCategory,
                IsConnected = true,
                IsPower = d is IPowerDevice,
                IsSpeed = d is ISpeedDevice
            })
            .Union(DeviceService.ConnectingDevices.Where(d => d.DeviceInformation != null).Select(d => new
            {
                d.DeviceInformation.DeviceCategory,
                IsConnected = false,
                IsPower = d is IPowerDevice,
                IsSpeed = d is ISpeedDevice
            }))
            .Union(DeviceService.InterruptedDevices.Where(d => d.DeviceInformation != null).Select(d => new
            {
                d.DeviceInformation.DeviceCategory,
                IsConnected = false,
                IsPower = d is IPowerDevice,
                IsSpeed = d is ISpeedDevice
            }))
            .ToList();

            // Without a power device, a member's trainer together with a connected speed sensor counts as power
            if (!items.Any(x => x.IsPower) && Member != null)
            {
                // Example: a member with a TrainerId, a connected speed sensor and no power device
                // adds a Power entry set to true, so IsPowerConnected turns true; if the sensor is
                // only connecting, the entry is false.
                if (Member.TrainerId != null)
                {
                    items.Add(new
                    {
                        DeviceCategory = DeviceCategory.Power,
                        IsConnected = items.Any(x => x.IsSpeed && x.IsConnected),
                        IsPower = true,
                        IsSpeed = false
                    });
                }
            }

            return items.GroupBy(x => x.DeviceCategory).ToDictionary(g => g.Key, g => g.Any(x => x.IsConnected));
        }

        private void Update()
        {
            var devices = TakeStatusSnapshot();

            // Yields null for a category absent from the snapshot, which keeps "no device" apart
            // from "not connected".
            bool? ConnectedOrNull(DeviceCategory c)
            {
                return devices.ContainsKey(c) ? (bool?)devices[c] : null;
            }

            bool hasSpeed = ConnectedOrNull(DeviceCategory.Speed) == true || ConnectedOrNull(DeviceCategory.SpeedCadence) == true;

            IsCadenceConnected = ConnectedOrNull(DeviceCategory.Cadence);
            IsHeartRateConnected = ConnectedOrNull(DeviceCategory.HeartRate);
            // `??` binds looser than `&&`, so a Power entry wins when present. Otherwise the flag
            // is true only when Trainer is connected and a speed or speed-and-cadence sensor is
            // connected. That fallback yields false rather than null, so this flag is never null.
            IsPowerConnected = ConnectedOrNull(DeviceCategory.Power) ?? ConnectedOrNull(DeviceCategory.Trainer) == true && hasSpeed;
            IsSpeedConnected = ConnectedOrNull(DeviceCategory.Speed);
            IsSpeedCadenceConnected = ConnectedOrNull(DeviceCategory.SpeedCadence);
            // IsTrainerConnected reads the FluidTrainer category, not the Trainer category that
            // the power fallback above uses.
            IsTrainerConnected = ConnectedOrNull(DeviceCategory.FluidTrainer);
        }
    }
}
