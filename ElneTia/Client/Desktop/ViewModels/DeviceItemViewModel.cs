/*
 * Wraps a device model for display as a list item, turning the model's changing properties into
 * read-only reactive properties. Most properties copy a model value, while the formatted metrics
 * combine a value with the device state, and speed also with the current member's unit preference,
 * to show a placeholder or a converted figure. Connect, Disconnect and Select are commands whose
 * results trigger model calls or navigation steps. A discovery tracker updates IsLost for this
 * item's device, and the item registers with the navigation engine on construction and deregisters
 * on Dispose.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class DeviceItemViewModel : ItemViewModel<DeviceModel>
    {
        private readonly MemberModelCache _memberModelCache;
        private readonly INavigationEngine _navigationEngine;
        private readonly IAccessor _accessor;
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Filled on the first read of Navigation, not in the constructor.
        /// </summary>
        private DeviceItemNavigation _navigation;
        private bool _isLost;

        /// <summary>
        /// Each helper is bound in the constructor to a pipeline over Model, and the matching
        /// public getter returns its latest value.
        /// </summary>
        private readonly ObservableAsPropertyHelper<NetworkType> _networkType;
        private readonly ObservableAsPropertyHelper<int?> _heartRate;
        private readonly ObservableAsPropertyHelper<string> _heartRateForamtted;
        private readonly ObservableAsPropertyHelper<int?> _cadence;
        private readonly ObservableAsPropertyHelper<string> _cadenceFormatted;
        private readonly ObservableAsPropertyHelper<double?> _speed;
        private readonly ObservableAsPropertyHelper<string> _speedFormatted;
        private readonly ObservableAsPropertyHelper<int?> _power;
        private readonly ObservableAsPropertyHelper<string> _powerFormatted;
        private readonly ObservableAsPropertyHelper<SignalStrength5Bars?> _signalStrength;
        private readonly ObservableAsPropertyHelper<bool> _providesCadenceData;
        private readonly ObservableAsPropertyHelper<bool> _providesHeartRateData;
        private readonly ObservableAsPropertyHelper<bool> _providesSpeedData;
        private readonly ObservableAsPropertyHelper<bool> _providesPowerData;
        private readonly ObservableAsPropertyHelper<SensorType> _sensorType;
        private readonly ObservableAsPropertyHelper<DeviceState> _state;
        private readonly ObservableAsPropertyHelper<string> _name;
        private readonly ObservableAsPropertyHelper<string> _type;
        private readonly ObservableAsPropertyHelper<string> _trainerResistanceLevel;
        private readonly ObservableAsPropertyHelper<string> _antIdentifier;


        public DeviceItemViewModel(MemberModelCache memberService, INavigationEngine navigationEngine, IDeviceService deviceService, IDeviceDiscoveryTracking deviceDiscoveryTracking, IAccessor accessor)
        {
            _memberModelCache = memberService ?? throw new ArgumentNullException(nameof(memberService));
            _navigationEngine = navigationEngine ?? throw new ArgumentNullException(nameof(navigationEngine));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            IsValid = false;

            // Navigation.ConnectDevice runs first; once the command yields its result, the
            // subscription below calls Model.Connect on the model's device.
            Connect = DisablingCommand.CreateFromTask(_ => Navigation.ConnectDevice(this), null, 500);
            Connect.Subscribe(_ => Model.Connect(Model.Device)).RegisterWith(this);

            // The task only returns true; the real work is Model.Forget, which runs in the
            // subscription on each result.
            Disconnect = ReactiveCommand.CreateFromTask(token => Task.FromResult(true));
            Disconnect.Subscribe(_ => Model.Forget()).RegisterWith(this);

            Select = DisablingCommand.CreateFromTask(_ => Navigation.SelectDevice(this), null, 500);

            // Changes to either Name or CustomName recompute the display name through FormatName.
            this.WhenAny(vm => vm.Model.Name, vm => vm.Model.CustomName, FormatName).ToProperty(this, vm => vm.Name, out _name).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.TrainerResistanceLevel).ToProperty(this, vm => vm.TrainerResistanceLevel, out _trainerResistanceLevel).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Device.Network).ToProperty(this, vm => vm.NetworkType, out _networkType).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.SensorType).ToProperty(this, vm => vm.SensorType, out _sensorType).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Type).ToProperty(this, vm => vm.Type, out _type).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.State).ToProperty(this, vm => vm.State, out _state).RegisterWith(this);
            // Watches only the Model reference, so the identifier is recomputed when a different
            // model is assigned, not when the model's Id changes.
            this.WhenAny(vm => vm.Model, x => FormatDeviceId(x.Value)).ToProperty(this, vm => vm.AntIdentifier, out _antIdentifier).RegisterWith(this);

            // State is included so that a device turning Lost switches the text to the placeholder
            // even if the last reading stays the same.
            this.WhenAny(vm => vm.Model.HeartRate, vm => vm.Model.State, FormatMetricData).ToProperty(this, vm => vm.HeartRateFormatted, out _heartRateForamtted).RegisterWith(this);
            this.WhenAny(vm => vm.Model.Cadence, vm => vm.Model.State, FormatMetricData).ToProperty(this, vm => vm.CadenceFormatted, out _cadenceFormatted).RegisterWith(this);
            this.WhenAny(vm => vm.Model.Power, vm => vm.Model.State, FormatMetricData).ToProperty(this, vm => vm.PowerFormatted, out _powerFormatted).RegisterWith(this);
            // IsMetric is observed only to trigger a refresh when the unit preference changes;
            // FormatSpeedData ignores its value and reads the preference through ConvertSpeedUnits
            // and SpeedUnitText.
            this.WhenAny(vm => vm.Model.Speed, vm => vm.Model.State, vm => vm._memberModelCache.Current.IsMetric, FormatSpeedData).ToProperty(this, vm => vm.SpeedFormatted, out _speedFormatted).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.ProvidesCadenceData).ToProperty(this, vm => vm.ProvidesCadenceData, out _providesCadenceData).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.ProvidesHeartRateData).ToProperty(this, vm => vm.ProvidesHeartRateData, out _providesHeartRateData).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.ProvidesSpeedData).ToProperty(this, vm => vm.ProvidesSpeedData, out _providesSpeedData).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.ProvidesPowerData).ToProperty(this, vm => vm.ProvidesPowerData, out _providesPowerData).RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.SignalStrength).ToProperty(this, vm => vm.SignalStrength, out _signalStrength).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Cadence).ToProperty(this, vm => vm.Cadence, out _cadence).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.Power).ToProperty(this, vm => vm.Power, out _power).RegisterWith(this);
            this.WhenAnyValue(vm => vm.Model.HeartRate).ToProperty(this, vm => vm.HeartRate, out _heartRate).RegisterWith(this);
            // Null speeds are filtered out, so Speed keeps its last converted value when the
            // model's speed becomes null.
            this.WhenAnyValue(vm => vm.Model.Speed).Where(speed => speed.HasValue).Select(speed => ConvertSpeedUnits(speed.Value)).ToProperty(this, vm => vm.Speed, out _speed).RegisterWith(this);

            // Each discovery event is flattened into its affected devices and filtered to this
            // item's device. Model is null-checked because the event may arrive before a model is
            // set.
            deviceDiscoveryTracking.DeviceDiscoveredOrLost
                .SelectMany(e => e.AffectedDevices())
                .Where(d => d == Model?.Device)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(d => IsLost = !deviceDiscoveryTracking.IsDeviceDiscovered(d))
                .RegisterWith(this);

            navigationEngine.Register(this);
        }

        /// <summary>
        /// Resolved from the accessor on first use and cached, so later reads return the same
        /// instance.
        /// </summary>
        public DeviceItemNavigation Navigation => _navigation ?? (_navigation = _accessor.Get<DeviceItemNavigation>());

        public bool IsLost
        {
            get => _isLost;
            private set => this.RaiseAndSetIfChanged(ref _isLost, value);
        }

        /// <summary>
        /// Base disposal runs first, then the item is removed from the navigation engine it joined
        /// in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _navigationEngine.Deregister(this);
        }

        /// <summary>
        /// Returns null for a null model or any network other than ANT. For an ANT id "1234:5" the
        /// result is "1234"; an id without ':' is returned whole.
        /// </summary>
        private string FormatDeviceId(DeviceModel device)
        {
            if (NetworkType.Ant == device?.NetworkType)
            {
                return device.Id.Split(':').FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// A custom name wins only when it is non-empty; an empty custom name falls back to the
        /// device name.
        /// </summary>
        private string FormatName(IObservedChange<DeviceItemViewModel, string> name, IObservedChange<DeviceItemViewModel, string> customName)
        {
            if (!string.IsNullOrEmpty(customName.Value))
            {
                return customName.Value;
            }
            else
            {
                return name.Value;
            }
        }

        /// <summary>
        /// For example, 72 with an active state gives "72", while a null value or a Lost state
        /// gives the placeholder.
        /// </summary>
        private string FormatMetricData(IObservedChange<DeviceItemViewModel, int?> metric, IObservedChange<DeviceItemViewModel, DeviceState> state)
        {
            if (!metric.Value.HasValue || state.Value == DeviceState.Lost)
            {
                return MetricPlaceholders.Default;
            }
            else
            {
                return metric.Value.ToString();
            }
        }
        /// <summary>
        /// For example, 36.0 with a metric member gives "36 kph", since the rounded double prints
        /// without a trailing ".0".
        /// </summary>
        private string FormatSpeedData(IObservedChange<DeviceItemViewModel, double?> speed, IObservedChange<DeviceItemViewModel, DeviceState> state, IObservedChange<DeviceItemViewModel, bool> a)
        {
            if (!speed.Value.HasValue || state.Value == DeviceState.Lost)
            {
                return MetricPlaceholders.Default;
            }
            return $"{ConvertSpeedUnits(speed.Value.Value)} {SpeedUnitText}";
        }

        public ReactiveCommand<object, Unit> Connect { get; }

        public ReactiveCommand<Unit, bool> Disconnect { get; }

        public ReactiveCommand<object, Unit> Select { get; }

        public NetworkType NetworkType => _networkType.Value;

        public int? HeartRate => _heartRate.Value;
        public string HeartRateFormatted => _heartRateForamtted.Value;

        public int? Cadence => _cadence.Value;
        public string CadenceFormatted => _cadenceFormatted.Value;

        public double? Speed => _speed.Value;
        public string SpeedFormatted => _speedFormatted.Value;

        public int? Power => _power.Value;
        public string PowerFormatted => _powerFormatted.Value;

        public SignalStrength5Bars? SignalStrength => _signalStrength.Value;

        public bool ProvidesCadenceData => _providesCadenceData.Value;
        public bool ProvidesHeartRateData => _providesHeartRateData.Value;
        public bool ProvidesSpeedData => _providesSpeedData.Value;
        public bool ProvidesPowerData => _providesPowerData.Value;
        public SensorType SensorType => _sensorType.Value;
        public DeviceState State => _state.Value;
        public string Name => _name.Value;
        public string Type => _type.Value;
        public string TrainerResistanceLevel => _trainerResistanceLevel.Value;
        public string AntIdentifier => _antIdentifier.Value;

        /// <summary>
        /// Empty when the device is lost or no current member is loaded, so no unit is shown in
        /// those cases.
        /// </summary>
        private string SpeedUnitText
        {
            get
            {
                if (Model.State == DeviceState.Lost || _memberModelCache?.Current == null)
                {
                    return string.Empty;
                }

                return _memberModelCache.Current.IsMetric ? "kph" : "mph";
            }
        }

        /// <summary>
        /// The input is treated as km/h: metric members get it unchanged, others get it in mph, and
        /// either way it is rounded to one decimal. For example, 10 km/h for an imperial member
        /// gives about 6.2. Math.Round uses banker's rounding by default, so 2.25 becomes 2.2.
        /// </summary>
        private double? ConvertSpeedUnits(double speed)
        {
            // With no current member the unit is unknown, so no value is produced.
            if (_memberModelCache.Current == null)
            {
                return null;
            }
            var convertedSpeed = _memberModelCache.Current.IsMetric ? speed : Conversions.KmPerHourToMilesPerHour(speed);
            var roundedSpeed = Math.Round(convertedSpeed, 1);
            return roundedSpeed;
        }
    }
}
