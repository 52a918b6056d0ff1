/*
 * Presents one device model to the desktop UI by turning its live readings, identity, calibration
 * state and trainer settings into bindable properties and commands. The constructor sets up every
 * flow. Read-only values come from ReactiveUI WhenAny chains over Model and are stored in
 * ObservableAsPropertyHelper fields. Editable values such as the name, trainer mode and levels,
 * power match and output-cadence-only are copied from the model into settable properties, and
 * after a throttle they are written back through the model or TrainerService. Trainer mode flows
 * both ways: SetTrainerProperties copies the model's mode into the pickers while the
 * _trainerModeUpdating flag is raised, and SetTrainerMode applies picker choices to the model,
 * reusing saved settings when the mode type changes. Services other than IMemberService are
 * resolved on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class DeviceViewModel : ViewModel<DeviceModel>
    {
        /// <summary>
        /// Display labels keyed by SensorType; SensorTypeFormatted looks up the model's current
        /// sensor type here through the dictionary indexer.
        /// </summary>
        private static readonly Dictionary<SensorType, string> SensorTypesFormatted = new Dictionary<SensorType, string>
        {
            {SensorType.CadenceSensor, "Cadence Sensor"},
            {SensorType.HeartRateSensor, "Heart Rate Sensor"},
            {SensorType.Unknown, "Unknown"},
            {SensorType.PowerMeter, "Power Meter"},
            {SensorType.SpeedMeter, "Speed Meter"},
            {SensorType.SpeedCadenceMeter, "Speed/Cadence Meter"},
            {SensorType.ElectronicTrainer, "Electronic Trainer"},
            {SensorType.VirtualPower, "Virtual Power"},
        };

        /// <summary>
        /// Display labels keyed by NetworkType; Btle and Bluegiga both show as "Bluetooth", so the
        /// label alone does not tell the two apart.
        /// </summary>
        private static readonly Dictionary<NetworkType, string> NetworkTypesFormatted = new Dictionary<NetworkType, string>
        {
            { NetworkType.Ant, "ANT+" },
            { NetworkType.Btle, "Bluetooth" },
            { NetworkType.Bluegiga, "Bluetooth" },
            { NetworkType.CompuTrainer, "CompuTrainer" }
        };

        private readonly IMemberService _memberService;
        /// <summary>
        /// Raised only while SetTrainerProperties copies the model's mode into the picker
        /// properties, so the picker pipeline can drop those echoes instead of sending them back to
        /// the model.
        /// </summary>
        private bool _trainerModeUpdating;
        /// <summary>
        /// These three service fields start null and are filled by the matching private properties
        /// the first time each service is needed.
        /// </summary>
        private IDeviceModelService _deviceModelService;
        private ITrainerService _trainerService;
        private IUrlService _urlService;

        public DeviceViewModel(IAccessor accessor, IMemberService memberService)
            : base(accessor)
        {
            // IMemberService is taken through the constructor rather than resolved lazily, because
            // the speed bindings below read it from the moment they are set up.
            if (memberService == null)
            {
                throw new ArgumentNullException(nameof(memberService));
            }
            _memberService = memberService;

            PowerMatchHelp = DisablingCommand.CreateFromTask(_ =>
            {
                UrlService.OpenPowerMatchHelp();
                // The command's delegate must return a task, so the synchronous call is followed
                // by an already-completed Task carrying Unit.
                return Task.FromResult(Unit.Default);
            }, throttle: 500);

            // Each execution runs the model's Calibrate observable, and the command passes each
            // CalibrationHistoryModel result to the subscriber below.
            ZeroOffsetCalibrate = ReactiveCommand.CreateFromObservable(() => Model.Calibrate());
            ZeroOffsetCalibrate.Subscribe(result =>
            {
                // A failed result sets the flag and a later success clears it, so the flag
                // reflects only the latest attempt.
                DidCalibrationFail = !result.WasSuccessful;

                if (result.WasSuccessful)
                {
                    // Only successful calibrations are persisted through DeviceModelService; a
                    // failed result leaves the stored calibration alone.
                    DeviceModelService.SaveCalibrationResult(Model);
                }
            });

            SpindownCalibrate = DisablingCommand.CreateFromTask(async _ =>
            {
                // Devices that do not implement ISpindownCalibratable make the command complete
                // without navigating anywhere.
                if (Model.Device is ISpindownCalibratable)
                {
                    await Navigation.SpindownCalibrateAsync(this);
                }
            }, throttle: 500);

            // Forget can run only while the device is Connected or already Forgotten.
            Forget = ReactiveCommand.CreateFromTask(_ => Model.Forget(), this.WhenAny(vm => vm.Model.State, state => state.Value == DeviceState.Connected || state.Value == DeviceState.Forgotten));

            // The display name is recomputed whenever either the base name or the custom name
            // changes; FormatName picks which one wins.
            this.WhenAny(vm => vm.Model.Name, vm => vm.Model.CustomName, FormatName)
                .BindTo(this, vm => vm.Name)
                .RegisterWith(this);

            // IsTrainer is true only for SensorType.ElectronicTrainer; every other sensor type,
            // including VirtualPower, gives false.
            this.WhenAny(vm => vm.Model.SensorType, x => x.Value == SensorType.ElectronicTrainer)
                .ToProperty(this, vm => vm.IsTrainer, out _isTrainer)
                .RegisterWith(this);

            //Heart Rate
            this.WhenAny(vm => vm.Model.HeartRate, vm => vm.Model.State, FormatMetricData)
                .ToProperty(this, vm => vm.HeartRateFormatted, out _heartRateFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.HeartRate, x => x.Value)
                .ToProperty(this, vm => vm.HeartRate, out _heartRate)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.ProvidesHeartRateData, x => x.Value)
                .ToProperty(this, vm => vm.ProvidesHeartRateData, out _providesHeartRateData)
                .RegisterWith(this);

            //Cadence
            this.WhenAny(vm => vm.Model.Cadence, vm => vm.Model.State, FormatMetricData)
                .ToProperty(this, vm => vm.CadenceFormatted, out _cadenceFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.Cadence, x => x.Value)
                .ToProperty(this, vm => vm.Cadence, out _cadence)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.ProvidesCadenceData, x => x.Value)
                .ToProperty(this, vm => vm.ProvidesCadenceData, out _providesCadenceData)
                .RegisterWith(this);

            //Speed
            this.WhenAny(vm => vm.Model.Speed, vm => vm.Model.State, FormatSpeedData)
                .ToProperty(this, vm => vm.SpeedFormatted, out _speedFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.Speed, x => x.Value)
                .ToProperty(this, vm => vm.Speed, out _speed)
                .RegisterWith(this);

            // The unit label is recomputed on each speed change and reads the member's IsMetric
            // setting at that moment. With no current member, or IsMetric not true, it shows
            // "MPH".
            this.WhenAny(vm => vm.Model.Speed, x => _memberService?.CurrentMember?.IsMetric == true ? "KPH" : "MPH")
                .ToProperty(this, vm => vm.SpeedUnits, out _speedUnits)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.ProvidesSpeedData, x => x.Value)
                .ToProperty(this, vm => vm.ProvidesSpeedData, out _providesSpeedData)
                .RegisterWith(this);

            //SignalStrength
            this.WhenAny(vm => vm.Model.SignalStrength, ss => ss.Value)
                .ToProperty(this, vm => vm.SignalStrength, out _signalStrength)
                .RegisterWith(this);

            //Power
            this.WhenAny(vm => vm.Model.Power, vm => vm.Model.State, FormatMetricData)
                .ToProperty(this, vm => vm.PowerFormatted, out _powerFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.Power, x => x.Value)
                .ToProperty(this, vm => vm.Power, out _power)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.ProvidesPowerData, x => x.Value)
                .ToProperty(this, vm => vm.ProvidesPowerData, out _providesPowerData)
                .RegisterWith(this);

            //Primary Data
            this.WhenAny(vm => vm.Model.SensorType, x => x.Value)
                .ToProperty(this, x => x.SensorType, out _sensorType)
                .RegisterWith(this);

            // The label is looked up again on each SensorType change, e.g. PowerMeter gives "Power
            // Meter".
            this.WhenAny(vm => vm.Model.SensorType, x => SensorTypesFormatted[x.Value])
                .ToProperty(this, x => x.SensorTypeFormatted, out _sensorTypeFormatted)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.NetworkType, x => x.Value)
                .ToProperty(this, x => x.NetworkType, out _networkType)
                .RegisterWith(this);

            this.WhenAny(vm => vm.Model.NetworkType, x => NetworkTypesFormatted[x.Value])
                .ToProperty(this, x => x.NetworkTypeFormatted, out _networkTypeFormatted)
                .RegisterWith(this);

            // This watches the Model instance itself, so the ID text is rebuilt when a different
            // model is assigned, not when FriendlyId changes on the same model.
            this.WhenAny(vm => vm.Model, x => FormatDeviceId(x.Value))
                .ToProperty(this, vm => vm.FriendlyId, out _friendlyId)
                .RegisterWith(this);

            //Calibration
            this.WhenAnyValue(vm => vm.Model.IsSpindownCalibratable, vm => vm.Model.State)
                .Subscribe(OnSpindownCalibratableChanged)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.IsZeroOffsetCalibratable, vm => vm.Model.State)
                .Subscribe(OnZeroCalibratableChanged)
                .RegisterWith(this);

            //Settings
            this.WhenAny(vm => vm.Model.SupportedModes, x => x.Value)
                .ToProperty(this, vm => vm.SupportedModes, out _supportedModes)
                .RegisterWith(this);

            // Converts the model's ITrainerMode into the TrainerMode enum the mode picker works
            // with.
            this.WhenAny(vm => vm.Model.CurrentTrainerMode, x => x.Value.ToTrainerMode())
                .BindTo(this, vm => vm.CurrentTrainerMode)
                .RegisterWith(this);

            // Both calibration texts follow the path Model.LastCalibration, so they refresh when
            // the model or its LastCalibration object changes as well as when the value does.
            this.WhenAny(vm => vm.Model.LastCalibration.Offset, offset => offset.Value.ToString())
                .ToProperty(this, vm => vm.OffsetText, out _offsetText)
                .RegisterWith(this);

            // The format gives the abbreviated month, a literal period, the day without a leading
            // zero and a four-digit year. Month names follow the current culture.
            this.WhenAny(vm => vm.Model.LastCalibration.Updated, updated => updated.Value.ToString("MMM. d, yyyy"))
                .ToProperty(this, vm => vm.UpdatedText, out _updatedText)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.IsCompuTrainer)
                .ToProperty(this, x => x.IsCompuTrainer, out _isCompuTrainer)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.IsOutputCadenceOnlyAvailable)
                .ToProperty(this, vm => vm.IsOutputCadenceOnlyAvailable, out _isOutputCadenceOnlyAvailable)
                .RegisterWith(this);

            // The model's value is pushed into the settable property. The throttled subscription
            // below then also sees these model-side changes, not just edits made in the UI.
            this.WhenAnyValue(m => m.Model.OutputCadenceOnly)
                .BindTo(this, vm => vm.OutputCadenceOnly)
                .RegisterWith(this);

            // ObservableForProperty skips the current value, so only later changes trigger a save.
            // Rapid toggles within 500 ms collapse into one save, made on the UI thread.
            this.ObservableForProperty(vm => vm.OutputCadenceOnly)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnOutputCadenceOnlyChanged)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.PowerMatchModes)
                .ToProperty(this, vm => vm.PowerMatchModes, out _powerMatchModes)
                .RegisterWith(this);

            // Power match and its offset are copied from the model's trainer settings into the
            // editable properties that the save pipeline below watches.
            this.WhenAnyValue(vm => vm.Model.TrainerSettings.PowerMatch)
                .BindTo(this, vm => vm.PowerMatch)
                .RegisterWith(this);

            this.WhenAnyValue(vm => vm.Model.TrainerSettings.Offset)
                .BindTo(this, vm => vm.PowerMatchOffset)
                .RegisterWith(this);

            // Edits to either value are saved together once 500 ms pass with no further change.
            // SaveTrainerSettings writes both values each time.
            this.WhenAnyValue(vm => vm.PowerMatch, vm => vm.PowerMatchOffset)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Subscribe(_ => SaveTrainerSettings())
                .RegisterWith(this);

            // The Where runs before the Throttle, so the flag is checked at the moment each
            // property changes. Changes raised inside SetTrainerProperties are dropped there,
            // while picker edits pass and apply SetTrainerMode after 200 ms of quiet.
            this.WhenAnyValue(vm => vm.CurrentTrainerMode, vm => vm.CurrentResistanceLevel, vm => vm.CurrentStandardLevel)
                .Where(_ => !_trainerModeUpdating)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SetTrainerMode())
                .RegisterWith(this);

            // Mode changes reported by the model are debounced by 200 ms and copied into the
            // pickers on the UI thread.
            this.WhenAnyValue(vm => vm.Model.CurrentTrainerMode)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(SetTrainerProperties)
                .RegisterWith(this);
        }

        /// <summary>
        /// When a new model is assigned, its mode is copied into the pickers at once instead of
        /// waiting for the throttled subscription above.
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            if (Model != null)
            {
                SetTrainerProperties(Model.CurrentTrainerMode);
            }
        }

        /// <summary>
        /// The service is resolved through GetDependency on first access and cached in the field,
        /// so later calls reuse the same instance.
        /// </summary>
        private IDeviceModelService DeviceModelService => _deviceModelService ?? (_deviceModelService = this.GetDependency<IDeviceModelService>());

        private ITrainerService TrainerService => _trainerService ?? (_trainerService = this.GetDependency<ITrainerService>());

        private IUrlService UrlService => _urlService ?? (_urlService = this.GetDependency<IUrlService>());

        private void SaveTrainerSettings()
        {
            // Returns early while there is no model or no trainer settings, e.g. for the initial
            // emission of the save pipeline before a model is in place.
            if (Model?.TrainerSettings == null) return;
            Model.TrainerSettings.Settings.Offset = PowerMatchOffset;
            Model.TrainerSettings.Settings.PowerMatch = PowerMatch;

            // Both values are written into the model's Settings object first, and then that same
            // object is passed to TrainerService.Save.
            TrainerService.Save(Model.TrainerSettings.Settings);
        }

        /// <summary>
        /// Levels change only for the matching mode type. For example, switching to Erg leaves
        /// CurrentResistanceLevel and CurrentStandardLevel at their previous values.
        /// </summary>
        private void SetTrainerProperties(ITrainerMode mode)
        {
            _trainerModeUpdating = true;
            CurrentTrainerMode = mode.ToTrainerMode();
            if (mode is IResistanceMode resistanceMode)
            {
                // Scale is a fraction and the picker works in whole percent, e.g. 0.35 becomes 35.
                // It is rounded, so a level the picker set as a float fraction reads back the same.
                CurrentResistanceLevel = (int)Math.Round(resistanceMode.Scale * 100);
            }

            if (mode is IStandardMode standardMode)
            {
                CurrentStandardLevel = standardMode.Level;
            }

            // The flag is lowered again before the method returns, so later picker edits reach
            // SetTrainerMode.
            _trainerModeUpdating = false;
        }

        /// <summary>
        /// Applies the picker state to the model. When the model is not yet in the chosen mode
        /// type, a mode stored in the trainer settings is reused instead of building a new one from
        /// the picker level.
        /// </summary>
        private void SetTrainerMode()
        {
            if (Model == null) return;
            var savedMode = Model.TrainerSettings?.Mode;
            switch (CurrentTrainerMode)
            {
                case TrainerMode.Standard:
                    // Switching into Standard from another mode restores the saved standard mode
                    // if one exists. The return skips building a new mode from the current picker
                    // level.
                    if (!(Model.CurrentTrainerMode is IStandardMode) &&
                        savedMode is IStandardMode)
                    {
                        Model.SetTrainerMode(savedMode);
                        return;
                    }

                    // The model is already in Standard mode, or no saved standard mode exists, so
                    // the picker's level is applied as a new StandardMode.
                    Model.SetTrainerMode(new StandardMode(CurrentStandardLevel));
                    break;
                case TrainerMode.Erg:
                    // Erg is set only when the model is not already in an Erg mode; the new mode
                    // starts at the model's DefaultErgPower.
                    if (!(Model.CurrentTrainerMode is IErgMode))
                        Model.SetTrainerMode(new ErgMode(Model.DefaultErgPower));
                    break;
                case TrainerMode.Resistance:
                    // Same rule as Standard: coming from another mode type restores a saved
                    // resistance mode when there is one.
                    if (!(Model.CurrentTrainerMode is IResistanceMode) &&
                        savedMode is IResistanceMode)
                    {
                        Model.SetTrainerMode(savedMode);
                        return;
                    }

                    // The whole-percent picker value becomes a float fraction, e.g. 35 gives
                    // 0.35f, the reverse of the scaling in SetTrainerProperties.
                    Model.SetTrainerMode(new ResistanceMode(CurrentResistanceLevel/100f));
                    break;
            }
        }

        /// <summary>
        /// A custom name wins when it has any characters; if it is null or empty, the device's own
        /// name is shown. For example, name "Sensor A" with custom name "" shows "Sensor A".
        /// </summary>
        private string FormatName(IObservedChange<DeviceViewModel, string> name, IObservedChange<DeviceViewModel, string> customName)
        {
            if (!string.IsNullOrEmpty(customName.Value))
            {
                return customName.Value;
            }

            return name.Value;
        }

        /// <summary>
        /// Shows the placeholder when there is no reading or the device is Forgotten, so a
        /// forgotten device stops showing its last value.
        /// </summary>
        private string FormatMetricData(IObservedChange<DeviceViewModel, int?> metric, IObservedChange<DeviceViewModel, DeviceState> state)
        {
            if (metric.Value == null || state.Value == DeviceState.Forgotten)
            {
                return MetricPlaceholders.Default;
            }

            return metric.Value.ToString();
        }

        /// <summary>
        /// Speed shows the placeholder for the same two cases. It also shows the placeholder when
        /// conversion gives null, which happens when there is no current member.
        /// </summary>
        private string FormatSpeedData(IObservedChange<DeviceViewModel, double?> speed, IObservedChange<DeviceViewModel, DeviceState> state)
        {
            if (speed.Value == null || state.Value == DeviceState.Forgotten)
            {
                return MetricPlaceholders.Default;
            }

            var speedInUnits = ConvertSpeedUnits(speed.Value.Value);
            return speedInUnits == null ? MetricPlaceholders.Default : speedInUnits.ToString();
        }

        /// <summary>
        /// Only ANT devices with a non-blank FriendlyId get text, e.g. FriendlyId "12345" gives
        /// "(ID: 12345)". Other network types and a null model give an empty string.
        /// </summary>
        private static string FormatDeviceId(DeviceModel device)
        {
            if (device == null || device.NetworkType != NetworkType.Ant)
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(device.FriendlyId))
            {
                return $"(ID: {device.FriendlyId})";
            }

            return string.Empty;
        }

        /// <summary>
        /// Conversion is delegated to the current member and rounded to one decimal, e.g. a
        /// converted 32.46 becomes 32.5. With no current member the result is null.
        /// </summary>
        private double? ConvertSpeedUnits(double speed)
        {
            var converted = _memberService.CurrentMember?.ConvertSpeed(speed);
            return converted == null ? (double?) null : Math.Round(converted.Value, 1);
        }

        private void OnOutputCadenceOnlyChanged(IObservedChange<DeviceViewModel, bool> outputCadenceOnly)
        {
            Model.SaveOutputCadenceOnly(outputCadenceOnly.Value);
            // Clearing Power makes the power readout fall back to the placeholder until a new
            // reading arrives in the new output setting.
            Model.Power = null;
        }

        /// <summary>
        /// Item1 is the model's calibratable flag and Item2 its state, in the order passed to
        /// WhenAnyValue.
        /// </summary>
        private void OnSpindownCalibratableChanged((bool, DeviceState) observedChange)
        {
            // Spindown is offered only while the device is Connected and reports support for it.
            IsSpindownCalibratable = observedChange.Item2 == DeviceState.Connected && observedChange.Item1;
        }

        private void OnZeroCalibratableChanged((bool, DeviceState) observedChange)
        {
            // Zero-offset calibration follows the same rule: the device must be Connected and
            // support it.
            IsZeroOffsetCalibratable = observedChange.Item2 == DeviceState.Connected && observedChange.Item1;
        }

        /// <summary>
        /// Executes Model.Forget and yields the forgotten IDevice; whether it can run follows the
        /// state condition given when the command is created.
        /// </summary>
        public ReactiveCommand<Unit, IDevice> Forget { get; }

        public bool HasLowBattery => false;

        public bool IsTrainer => _isTrainer.Value;

        /// <summary>
        /// Written by the BindTo from FormatName; the setter raises change notification only when
        /// the value actually differs.
        /// </summary>
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string HeartRateFormatted => _heartRateFormatted.Value;

        public int? HeartRate => _heartRate.Value;

        public bool ProvidesHeartRateData => _providesHeartRateData.Value;

        public int? Cadence => _cadence.Value;

        public string CadenceFormatted => _cadenceFormatted.Value;

        public bool ProvidesCadenceData => _providesCadenceData.Value;

        public double? Speed => _speed.Value;

        /// <summary>
        /// Holds "KPH" or "MPH" for the view; it is recomputed alongside each speed change.
        /// </summary>
        public string SpeedUnits => _speedUnits.Value;

        public string SpeedFormatted => _speedFormatted.Value;

        public bool ProvidesSpeedData => _providesSpeedData.Value;

        /// <summary>
        /// Mirrors the model's signal strength unchanged; null passes through as null.
        /// </summary>
        public SignalStrength5Bars? SignalStrength => _signalStrength.Value;

        public int? Power => _power.Value;

        public string PowerFormatted => _powerFormatted.Value;

        public bool ProvidesPowerData => _providesPowerData.Value;

        public SensorType SensorType => _sensorType.Value;

        public string SensorTypeFormatted => _sensorTypeFormatted.Value;

        public NetworkType NetworkType => _networkType.Value;

        public string NetworkTypeFormatted => _networkTypeFormatted.Value;

        //Calibration
        public bool IsSpindownCalibratable
        {
            get => _isSpindownCalibratable;
            set => this.RaiseAndSetIfChanged(ref _isSpindownCalibratable, value);
        }

        public bool IsZeroOffsetCalibratable
        {
            get => _isZeroOffsetCalibratable;
            set => this.RaiseAndSetIfChanged(ref _isZeroOffsetCalibratable, value);
        }

        public bool IsCompuTrainer => _isCompuTrainer.Value;

        public bool IsOutputCadenceOnlyAvailable => _isOutputCadenceOnlyAvailable.Value;

        /// <summary>
        /// Two-way value: the model writes it through a binding, the view writes it directly, and
        /// both routes end in the throttled save.
        /// </summary>
        public bool OutputCadenceOnly
        {
            get => _outputCadenceOnly;
            set => this.RaiseAndSetIfChanged(ref _outputCadenceOnly, value);
        }

        public TrainerMode[] SupportedModes => _supportedModes.Value;

        public PowerMatch[] PowerMatchModes => _powerMatchModes.Value;

        /// <summary>
        /// PowerMatch and PowerMatchOffset are set from the model's trainer settings and by the
        /// view; any change leads to a throttled TrainerService save.
        /// </summary>
        public PowerMatch PowerMatch
        {
            get => _powerMatch;
            set => this.RaiseAndSetIfChanged(ref _powerMatch, value);
        }

        public int PowerMatchOffset
        {
            get => _powerMatchOffset;
            set => this.RaiseAndSetIfChanged(ref _powerMatchOffset, value);
        }

        public string FriendlyId => _friendlyId.Value;

        /// <summary>
        /// Picker state for the trainer mode. It is written both by SetTrainerProperties and by the
        /// view, and non-echo changes drive SetTrainerMode.
        /// </summary>
        public TrainerMode CurrentTrainerMode
        {
            get => _currentTrainerMode;
            set => this.RaiseAndSetIfChanged(ref _currentTrainerMode, value);
        }

        /// <summary>
        /// Resistance as a whole percent, e.g. 35 for a 0.35 scale.
        /// </summary>
        public int CurrentResistanceLevel
        {
            get => _currentResistanceLevel;
            set => this.RaiseAndSetIfChanged(ref _currentResistanceLevel, value);
        }

        public StandardLevel CurrentStandardLevel
        {
            get => _currentStandardLevel;
            set => this.RaiseAndSetIfChanged(ref _currentStandardLevel, value);
        }

        public string OffsetText => _offsetText.Value;

        public string UpdatedText => _updatedText.Value;

        /// <summary>
        /// Set after each zero-offset calibration result; true means the latest attempt failed.
        /// </summary>
        public bool DidCalibrationFail
        {
            get => _didCalibrationFail;
            set => this.RaiseAndSetIfChanged(ref _didCalibrationFail, value);
        }

        /// <summary>
        /// Resolved on first access and cached. The spindown command uses it to open spindown
        /// calibration for this view model.
        /// </summary>
        public DeviceNavigation Navigation => _navigation ?? (_navigation = this.GetDependency<DeviceNavigation>());

        public ReactiveCommand<object, Unit> SpindownCalibrate { get; }

        public ReactiveCommand<Unit, CalibrationHistoryModel> ZeroOffsetCalibrate { get; }

        public ReactiveCommand<object, Unit> PowerMatchHelp { get; }

        /// <summary>
        /// Only physical device models accept a custom name; for other models the call does
        /// nothing. A successful change reaches Name through the CustomName binding.
        /// </summary>
        public void SetCustomName(string value)
        {
            (Model as PhysicalDeviceModel)?.SetCustomName(value);
        }

        /// <summary>
        /// These read-only helpers are each assigned once, through ToProperty's out parameter in
        /// the constructor, and back the matching get-only properties.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isTrainer;
        private readonly ObservableAsPropertyHelper<bool> _isCompuTrainer;
        private readonly ObservableAsPropertyHelper<bool> _isOutputCadenceOnlyAvailable;
        private readonly ObservableAsPropertyHelper<bool> _providesHeartRateData;

        private string _name;

        private readonly ObservableAsPropertyHelper<string> _heartRateFormatted;
        private readonly ObservableAsPropertyHelper<int?> _heartRate;

        private readonly ObservableAsPropertyHelper<int?> _cadence;
        private readonly ObservableAsPropertyHelper<string> _cadenceFormatted;
        private readonly ObservableAsPropertyHelper<bool> _providesCadenceData;

        private readonly ObservableAsPropertyHelper<double?> _speed;
        private readonly ObservableAsPropertyHelper<string> _speedUnits;
        private readonly ObservableAsPropertyHelper<string> _speedFormatted;
        private readonly ObservableAsPropertyHelper<bool> _providesSpeedData;
        private readonly ObservableAsPropertyHelper<SignalStrength5Bars?> _signalStrength;

        private readonly ObservableAsPropertyHelper<int?> _power;
        private readonly ObservableAsPropertyHelper<string> _powerFormatted;
        private readonly ObservableAsPropertyHelper<bool> _providesPowerData;

        private readonly ObservableAsPropertyHelper<SensorType> _sensorType;
        private readonly ObservableAsPropertyHelper<string> _sensorTypeFormatted;

        private readonly ObservableAsPropertyHelper<NetworkType> _networkType;
        private readonly ObservableAsPropertyHelper<string> _networkTypeFormatted;

        /// <summary>
        /// Plain backing fields for the settable properties. RaiseAndSetIfChanged updates them and
        /// raises the change events that the pipelines react to.
        /// </summary>
        private bool _isSpindownCalibratable;
        private bool _isZeroOffsetCalibratable;
        private bool _outputCadenceOnly;

        private readonly ObservableAsPropertyHelper<TrainerMode[]> _supportedModes;
        private readonly ObservableAsPropertyHelper<PowerMatch[]> _powerMatchModes;
        private PowerMatch _powerMatch;
        private int _powerMatchOffset;
        private readonly ObservableAsPropertyHelper<string> _friendlyId;
        /// <summary>
        /// Picker state shared by SetTrainerProperties, which fills it from the model, and
        /// SetTrainerMode, which reads it to build new modes.
        /// </summary>
        private TrainerMode _currentTrainerMode;
        private int _currentResistanceLevel;
        private StandardLevel _currentStandardLevel;
        private readonly ObservableAsPropertyHelper<string> _offsetText;
        private readonly ObservableAsPropertyHelper<string> _updatedText;
        private bool _didCalibrationFail;
        private DeviceNavigation _navigation;
    }
}
