/*
 * Fills a DeviceModel from one discovered device and keeps it current. The constructor copies the
 * device's name, category and capabilities, and subscribes on the UI thread to its state, signal
 * and reading streams and, for a trainer, to its mode. When there is a current member, it then
 * loads that member's saved record, custom name, last calibration and trainer settings for the
 * device. The actions pair or unpair the device for the current member before connecting or
 * disconnecting it, while calibration, trainer mode and cadence-only output write through to the
 * device and to persistence.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.CompuTrainer;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Desktop.Models
{
    /// <summary>
    /// A real device found by discovery: readings follow the device's streams, and connecting,
    /// forgetting, calibrating and settings go through the device layer and the rider's saved
    /// device records.
    /// </summary>
    public class PhysicalDeviceModel : DeviceModel
    {
        private readonly IDeviceService _deviceService;
        private readonly IMemberService _memberService;
        private readonly ITrainerModeManager _trainerModeManager;
        private readonly IDevicePersistence _devicePersistence;
        /// <summary>
        /// Holds the constructor's subscriptions.
        /// </summary>
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();

        public PhysicalDeviceModel(IDevice device,
                                   IDeviceService deviceService,
                                   IDeviceDiscoveryTracking deviceDiscoveryTracking,
                                   IDeviceController deviceController,
                                   IMemberService memberService,
                                   IUnitOfWork unitOfWork,
                                   IModelCache<TrainerSettingsModel> settingsCache,
                                   ITrainerModeManager trainerModeManager,
                                   IDevicePersistence devicePersistence)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            _deviceService = deviceService;
            _memberService = memberService;
            _trainerModeManager = trainerModeManager;
            _devicePersistence = devicePersistence;

            // The name from the device information is preferred; the device's own name is used
            // when that information or its name is missing.
            Name = device.DeviceInformation?.Name ?? device.Name;
            // The screens name a sensor by its category (DeviceViewModel's table), not by the
            // device class's own sensor type.
            SensorType = device.DeviceInformation?.DeviceCategory switch
            {
                DeviceCategory.Cadence => SensorType.CadenceSensor,
                DeviceCategory.HeartRate => SensorType.HeartRateSensor,
                DeviceCategory.Power => SensorType.PowerMeter,
                DeviceCategory.Speed => SensorType.SpeedMeter,
                DeviceCategory.Trainer => SensorType.ElectronicTrainer,
                DeviceCategory.VirtualPower => SensorType.VirtualPower,
                DeviceCategory.SpeedCadence => SensorType.SpeedCadenceMeter,
                _ => SensorType.Unknown,
            };
            NetworkType = device.Network;
            State = device.State;
            // Capabilities come from the interfaces the device implements: a device that is both
            // IPowerDevice and ICadenceDevice shows power and cadence.
            ProvidesPowerData = device is IPowerDevice;
            ProvidesSpeedData = device is ISpeedDevice;
            ProvidesCadenceData = device is ICadenceDevice;
            ProvidesHeartRateData = device is IHeartRateDevice;
            IsZeroOffsetCalibratable = device is IZeroCalibratable;
            IsSpindownCalibratable = device is ISpindownCalibratable;
            IsCompuTrainer = device is CompuTrainerDevice;
            IsOutputCadenceOnlyAvailable = device is IOptionalCadenceOnlyDevice;
            // False when the device does not offer the cadence-only option.
            OutputCadenceOnly = (device as IOptionalCadenceOnlyDevice)?.OutputCadenceOnly ?? false;

            device.DeviceStateChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(d => State = d.State).RegisterWith(_lifetimeManager);
            // Signal readings pass through RssiAsThrottledSignalStrength, which yields the
            // five-bar values the SignalStrength property holds.
            device.SignalStrength.RssiAsThrottledSignalStrength().ObserveOn(RxApp.MainThreadScheduler).Subscribe(s => SignalStrength = s).RegisterWith(_lifetimeManager);
            (device as IPowerDevice)?.PowerUpdated.ObserveOn(RxApp.MainThreadScheduler).Subscribe(u => Power = u.Value).RegisterWith(_lifetimeManager);
            (device as ISpeedDevice)?.SpeedUpdated.ObserveOn(RxApp.MainThreadScheduler).Subscribe(u => Speed = u.Value).RegisterWith(_lifetimeManager);
            (device as ICadenceDevice)?.CadenceUpdated.ObserveOn(RxApp.MainThreadScheduler).Subscribe(u => Cadence = u.Value).RegisterWith(_lifetimeManager);
            (device as IHeartRateDevice)?.HeartRateUpdated.ObserveOn(RxApp.MainThreadScheduler).Subscribe(u => HeartRate = u.Value).RegisterWith(_lifetimeManager);

            if (device is ITrainerDevice trainer)
            {
                SupportedModes = trainer.SupportedModes;
                DefaultErgPower = trainer.DefaultErgPower;
                CurrentTrainerMode = trainer.CurrentTrainerMode;
                // Every PowerMatch value is offered.
                PowerMatchModes = (PowerMatch[]) Enum.GetValues(typeof(PowerMatch));
                trainer.TrainerModeChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(m => CurrentTrainerMode = m).RegisterWith(_lifetimeManager);
            }

            var member = memberService.CurrentMember;
            if (member == null)
            {
                // Without a current member there is nothing saved to look up, so the saved device,
                // custom name, last calibration and trainer settings stay unset.
                return;
            }

            SavedDevice = devicePersistence.GetDevice(device.Id, member.Id);
            // The custom name is subscribed to rather than read once, so every value the stream
            // yields reaches the model.
            devicePersistence.GetDeviceCustomName(device.Id, member.Id)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(n => CustomName = n)
                .RegisterWith(_lifetimeManager);

            var calibration = devicePersistence.GetLastCalibration(device, member);
            if (calibration != null)
            {
                // Copied field by field into a model for the screen.
                LastCalibration = new CalibrationHistoryModel
                {
                    AutoZeroStatus = calibration.AutoZeroStatus, Offset = calibration.Offset,
                    Temperature = calibration.Temperature, Time = calibration.Time, Updated = calibration.Updated
                };
            }

            // Settings are matched on both the member and the saved device's id.
            TrainerSettings = settingsCache.Data.FirstOrDefault(s => s.MemberId == member.Id && s.DeviceId == SavedDevice?.Id);
        }

        /// <summary>
        /// Read at each use, so each action acts for whoever is the current member at that moment.
        /// </summary>
        private int MemberId => _memberService.CurrentMember.Id;

        public override void Connect(IDevice device)
        {
            _devicePersistence.PairDevice(device.Id, MemberId);
            _deviceService.ConnectDevice(device);
        }

        public override Task<IDevice> Forget()
        {
            // Unpairs for the current member and disconnects; the returned task is already
            // complete and holds this model's device.
            _devicePersistence.UnPairDevice(Device.Id, MemberId);
            _deviceService.DisconnectDevice(Device);
            return Task.FromResult(Device);
        }

        /// <summary>
        /// Runs a zero-offset calibration and yields its one result; a success becomes the
        /// model's last calibration.
        /// </summary>
        public override IObservable<CalibrationHistoryModel> Calibrate()
        {
            // Valid only when IsZeroOffsetCalibratable is true; for any other device this cast
            // throws InvalidCastException.
            var device = (IZeroCalibratable) Device;
            // Success and failure streams are merged, and Take(1) keeps whichever comes first; a
            // failure yields a model with WasSuccessful false and only its Updated value.
            var result = device.ZeroCalibrationCompleted.Select(r => new CalibrationHistoryModel
                {
                    AutoZeroStatus = (byte) r.AutoZeroStatus, Offset = r.Offset, Updated = r.Updated
                })
                .Merge(device.ZeroCalibrationFailure.Select(r => new CalibrationHistoryModel {WasSuccessful = false, Updated = r.Updated}))
                .Take(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(r =>
                {
                    if (r.WasSuccessful)
                    {
                        LastCalibration = r;
                    }
                });
            // Nothing starts until a subscription is made, and each subscriber starts its own
            // calibration; the result stream is subscribed before device.Calibrate, so a result
            // raised right away is not missed.
            return Observable.Create<CalibrationHistoryModel>(observer =>
            {
                var subscription = result.Subscribe(observer);
                device.Calibrate();
                return subscription;
            });
        }

        public override void SetTrainerMode(ITrainerMode mode)
        {
            // Valid only for a trainer; the mode is set on the device first and then handed to the
            // trainer mode manager to save.
            var trainer = (ITrainerDevice) Device;
            trainer.SetTrainerMode(mode);
            _trainerModeManager.TrySaveTestMode(mode, trainer);
        }

        public override void SaveOutputCadenceOnly(bool outputCadenceOnly)
        {
            ((IOptionalCadenceOnlyDevice) Device).OutputCadenceOnly = outputCadenceOnly;
            // The device, the stored preference for the current member and the property are
            // updated in that order.
            _devicePersistence.PreferOutputCadenceOnly(Device.Id, MemberId, outputCadenceOnly);
            OutputCadenceOnly = outputCadenceOnly;
        }

        public void SetCustomName(string name)
        {
            // Stored for the current member, then shown.
            _devicePersistence.SetCustomName(Device.Id, MemberId, name);
            CustomName = name;
        }
    }
}
