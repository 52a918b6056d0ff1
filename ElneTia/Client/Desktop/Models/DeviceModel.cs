/*
 * Holds everything the device screens bind to for one device as change-notifying properties, and
 * leaves connecting, forgetting, calibrating, trainer mode and cadence-only output to subclasses.
 * Each settable property raises a change only when its value differs; Id and FriendlyId are read
 * through the current device each time.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Desktop.Models
{
    /// <summary>
    /// A device as the device screens show it: its readings, state, capabilities and the rider's
    /// saved settings for it.
    /// </summary>
    public abstract class DeviceModel : ReactiveObject
    {
        /// <summary>
        /// Backing fields of the properties below; the nullable readings stay null until a value is
        /// set, which lets a screen tell 'no reading yet' from zero.
        /// </summary>
        private IDevice _device;
        private string _name, _customName, _type, _trainerResistanceLevel;
        private DeviceState _state;
        private SensorType _sensorType;
        private NetworkType _networkType;
        private int? _heartRate, _cadence, _power;
        private double? _speed;
        private bool _providesHeartRateData, _providesCadenceData, _providesSpeedData, _providesPowerData;
        private SignalStrength5Bars? _signalStrength;
        private bool _isSpindownCalibratable, _isZeroOffsetCalibratable, _isCompuTrainer, _isOutputCadenceOnlyAvailable, _outputCadenceOnly;
        /// <summary>
        /// The trainer fields stay null or 0 unless a subclass sets them, which PhysicalDeviceModel
        /// does only for trainers.
        /// </summary>
        private TrainerMode[] _supportedModes;
        private ITrainerMode _currentTrainerMode;
        private PowerMatch[] _powerMatchModes;
        private ushort _defaultErgPower;
        private CalibrationHistoryModel _lastCalibration;
        private TrainerSettingsModel _trainerSettings;
        private Device _savedDevice;

        /// <summary>
        /// Only subclasses can set the device; Id and FriendlyId below are null while it is null.
        /// </summary>
        public IDevice Device { get => _device; protected set => this.RaiseAndSetIfChanged(ref _device, value); }
        public string Id => Device?.Id;
#pragma warning disable 612
        public string FriendlyId => Device?.FriendlyId;
#pragma warning restore 612
        public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }
        /// <summary>
        /// CustomName is the rider's own name for the device, kept apart from Name, the name the
        /// device reports.
        /// </summary>
        public string CustomName { get => _customName; set => this.RaiseAndSetIfChanged(ref _customName, value); }
        public string Type { get => _type; set => this.RaiseAndSetIfChanged(ref _type, value); }
        public string TrainerResistanceLevel { get => _trainerResistanceLevel; set => this.RaiseAndSetIfChanged(ref _trainerResistanceLevel, value); }
        public DeviceState State { get => _state; set => this.RaiseAndSetIfChanged(ref _state, value); }
        public SensorType SensorType { get => _sensorType; set => this.RaiseAndSetIfChanged(ref _sensorType, value); }
        public NetworkType NetworkType { get => _networkType; set => this.RaiseAndSetIfChanged(ref _networkType, value); }
        /// <summary>
        /// Latest readings; each Provides… flag below says whether the device can deliver that
        /// reading at all, whether or not one has arrived.
        /// </summary>
        public int? HeartRate { get => _heartRate; set => this.RaiseAndSetIfChanged(ref _heartRate, value); }
        public int? Cadence { get => _cadence; set => this.RaiseAndSetIfChanged(ref _cadence, value); }
        public int? Power { get => _power; set => this.RaiseAndSetIfChanged(ref _power, value); }
        public double? Speed { get => _speed; set => this.RaiseAndSetIfChanged(ref _speed, value); }
        public bool ProvidesHeartRateData { get => _providesHeartRateData; set => this.RaiseAndSetIfChanged(ref _providesHeartRateData, value); }
        public bool ProvidesCadenceData { get => _providesCadenceData; set => this.RaiseAndSetIfChanged(ref _providesCadenceData, value); }
        public bool ProvidesSpeedData { get => _providesSpeedData; set => this.RaiseAndSetIfChanged(ref _providesSpeedData, value); }
        public bool ProvidesPowerData { get => _providesPowerData; set => this.RaiseAndSetIfChanged(ref _providesPowerData, value); }
        /// <summary>
        /// Signal strength in five-bar steps, null until one is known.
        /// </summary>
        public SignalStrength5Bars? SignalStrength { get => _signalStrength; set => this.RaiseAndSetIfChanged(ref _signalStrength, value); }
        public bool IsSpindownCalibratable { get => _isSpindownCalibratable; set => this.RaiseAndSetIfChanged(ref _isSpindownCalibratable, value); }
        public bool IsZeroOffsetCalibratable { get => _isZeroOffsetCalibratable; set => this.RaiseAndSetIfChanged(ref _isZeroOffsetCalibratable, value); }
        public bool IsCompuTrainer { get => _isCompuTrainer; set => this.RaiseAndSetIfChanged(ref _isCompuTrainer, value); }
        public bool IsOutputCadenceOnlyAvailable { get => _isOutputCadenceOnlyAvailable; set => this.RaiseAndSetIfChanged(ref _isOutputCadenceOnlyAvailable, value); }
        /// <summary>
        /// OutputCadenceOnly is the current choice; IsOutputCadenceOnlyAvailable says whether the
        /// device offers that choice at all.
        /// </summary>
        public bool OutputCadenceOnly { get => _outputCadenceOnly; set => this.RaiseAndSetIfChanged(ref _outputCadenceOnly, value); }
        public TrainerMode[] SupportedModes { get => _supportedModes; set => this.RaiseAndSetIfChanged(ref _supportedModes, value); }
        public ITrainerMode CurrentTrainerMode { get => _currentTrainerMode; set => this.RaiseAndSetIfChanged(ref _currentTrainerMode, value); }
        public PowerMatch[] PowerMatchModes { get => _powerMatchModes; set => this.RaiseAndSetIfChanged(ref _powerMatchModes, value); }
        public ushort DefaultErgPower { get => _defaultErgPower; set => this.RaiseAndSetIfChanged(ref _defaultErgPower, value); }
        /// <summary>
        /// LastCalibration holds the most recent calibration shown for the device, and
        /// TrainerSettings the saved settings matched to it.
        /// </summary>
        public CalibrationHistoryModel LastCalibration { get => _lastCalibration; set => this.RaiseAndSetIfChanged(ref _lastCalibration, value); }
        public TrainerSettingsModel TrainerSettings { get => _trainerSettings; set => this.RaiseAndSetIfChanged(ref _trainerSettings, value); }

        /// <summary>
        /// The rider's stored record of this device; calibration results are saved against it.
        /// </summary>
        public Device SavedDevice { get => _savedDevice; set => this.RaiseAndSetIfChanged(ref _savedDevice, value); }

        /// <summary>
        /// Connect receives the device to pair and connect instead of using Device.
        /// </summary>
        public abstract void Connect(IDevice device);

        /// <summary>
        /// Forget completes with the device that was forgotten.
        /// </summary>
        public abstract Task<IDevice> Forget();

        /// <summary>
        /// Calibrate yields calibration results for the screen to show.
        /// </summary>
        public abstract IObservable<CalibrationHistoryModel> Calibrate();

        public abstract void SetTrainerMode(ITrainerMode mode);

        /// <summary>
        /// Applies and stores the cadence-only choice.
        /// </summary>
        public abstract void SaveOutputCadenceOnly(bool outputCadenceOnly);
    }
}
