/*
 * Restores per-member device state whenever a device connects: the newest saved calibration offset
 * for offset-calibratable devices lacking one, the stored pro-flywheel flag for kinetic trainers,
 * and the stored offset and power-match settings for trainers. Initialize subscribes to the device
 * service's connected stream and also walks the devices already connected, so both cases take the
 * same restore path. Each restore first looks up the saved Device row for the current member, and
 * nothing changes when there is no member or no row. Restored trainers are kept in a map so that
 * later edits in the trainer settings cache reach the live device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Handles calibration restoral when the system reaches into the lifecycle of each device's connected event.
    /// </summary>
    /// <remarks>
    /// A wizard or wizard-like step handles calibration normally.  However, heartrate monitors and power meters have no
    /// associated wizard, which means the product relies on this particular service.  Similarly,
    /// <see cref="IKineticDevice">kinetic trainers</see> should keep the last known settings for Kinetic pro flywheel or
    /// inRide.  Although the device may skip it's internal mechanism of notifying which settings are necessary, it's
    /// more reliable to maintain local state.
    /// </remarks>
    public class DeviceConnectedService
    {
        /// <summary>
        /// These service references are resolved through Accessor on the first use of their
        /// properties and then cached here.
        /// </summary>
        private IDeviceService _deviceService;
        private IMemberService _memberService;
        private IModelCache<TrainerSettingsModel> _trainerSettingsModelCache;
        private IUnitOfWork _unitOfWork;

        /// <summary>
        /// Maps each trainer device instance to the settings found at its first restore;
        /// KeepPowerMatchSettingInSync searches it by settings Id to find which device an edit
        /// belongs to.
        /// </summary>
        private readonly Dictionary<ITrainerDevice, TrainerSettings> _trainerSettingsMap =
            new Dictionary<ITrainerDevice, TrainerSettings>();

        public DeviceConnectedService(IAccessor accessor) =>
            Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));

        public void Initialize()
        {
            // Only devices whose Offset is still unset get the saved offset, so a value the device
            // already reports is never overwritten.
            var offsetCalibratables = DeviceService.DeviceConnected.OfType<IOffsetCalibratable>().Where(
                offsetCalibratable => !offsetCalibratable.Offset.HasValue);
            offsetCalibratables.Subscribe(RestoreLastSavedOffsetOnConnect);

            var kineticDevices = DeviceService.DeviceConnected.OfType<IKineticDevice>();
            kineticDevices.Subscribe(RestoreInrideSettings);

            var trainerDevices = DeviceService.DeviceConnected.OfType<ITrainerDevice>();
            trainerDevices.Subscribe(RestoreTrainerSettings);

            // The stream covers later connections, while the current list is handled here with the
            // same filters and handlers.
            DeviceService.ConnectedDevices.OfType<IOffsetCalibratable>()
                .Where(offsetCalibratable => !offsetCalibratable.Offset.HasValue)
                .ForEach(RestoreLastSavedOffsetOnConnect);

            DeviceService.ConnectedDevices.OfType<IKineticDevice>().ForEach(RestoreInrideSettings);
            DeviceService.ConnectedDevices.OfType<ITrainerDevice>().ForEach(RestoreTrainerSettings);

            KeepPowerMatchSettingInSync();
        }

        /// <summary>
        /// An item change whose Sender.Id matches a mapped settings Id copies Sender.Settings onto
        /// that trainer; changes for trainers never restored in this session match nothing and are
        /// ignored.
        /// </summary>
        private void KeepPowerMatchSettingInSync() =>
            TrainerSettingsModelCache.Data.ItemChanged.Subscribe(
                update =>
                {
                    var trainer = _trainerSettingsMap
                        .Where(p => p.Value.Id == update.Sender.Id)
                        .Select(p => p.Key)
                        .FirstOrDefault();
                    if (trainer != null)
                    {
                        UpdateTrainerSettings(trainer, update.Sender.Settings);
                    }
                });

        private void RestoreTrainerSettings(ITrainerDevice device)
        {
            var settings = GetTrainerSettings(device);
            if (settings == null)
            {
                return;
            }

            // The check keeps Add from throwing when the same device instance connects again; the
            // first settings object stays in the map, while the freshly read settings are still
            // applied below.
            if (!_trainerSettingsMap.ContainsKey(device))
            {
                _trainerSettingsMap.Add(device, settings);
            }
            UpdateTrainerSettings(device, settings);
        }

        private void UpdateTrainerSettings(ITrainerDevice device, TrainerSettings settings)
        {
            device.MatchOffset = settings.Offset;
            device.PowerMatch = settings.PowerMatch;
        }

        private void RestoreInrideSettings(IKineticDevice device)
        {
            var inrideSettings = InrideSettings(device);
            if (inrideSettings != null)
            {
                device.HasProFlywheel = inrideSettings.HasProFlywheel;
            }
        }

        private void RestoreLastSavedOffsetOnConnect(IOffsetCalibratable device)
        {
            var lastCalibration = LastCalibration(device);
            if (lastCalibration != null)
            {
                device.Offset = lastCalibration.Offset;
            }
        }

        private Calibration LastCalibration(IDevice device)
        {
            var savedDevice = GetSavedDevice(device);
            if (savedDevice == null)
            {
                return null;
            }

            // Picks the newest calibration by Updated for this member and device, so rows updated
            // at 9:00 and 10:00 give the 10:00 offset; the result is null when none were saved.
            return UnitOfWork.Query<Calibration>()
                .Where(cal => cal.MemberId == savedDevice.MemberId && cal.DeviceId == savedDevice.Id)
                .OrderByDescending(cal => cal.Updated)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the member's stored record for this device, or creates and commits one with only
        /// DeviceId and MemberId set, so a first connect applies that new record's HasProFlywheel
        /// value.
        /// </summary>
        private InrideSettings InrideSettings(IDevice device)
        {
            var savedDevice = GetSavedDevice(device);
            if (savedDevice == null)
            {
                return null;
            }

            var settings = UnitOfWork.Query<InrideSettings>()
                .FirstOrDefault(s => s.MemberId == savedDevice.MemberId && s.DeviceId == savedDevice.Id);
            if (settings != null)
            {
                return settings;
            }

            // Create an appropriate rec for this member
            // Note that the same device may have different committed states for different users
            settings = UnitOfWork.Create<InrideSettings>(
                newSettings =>
                {
                    newSettings.DeviceId = savedDevice.Id;
                    newSettings.MemberId = savedDevice.MemberId;
                });
            UnitOfWork.Commit();

            return settings;
        }

        private TrainerSettings GetTrainerSettings(ITrainerDevice trainer)
        {
            var savedDevice = GetSavedDevice(trainer);
            if (savedDevice != null)
            {
                return Accessor.Get<ITrainerService>().Get(savedDevice);
            }
            return null;
        }

        /// <summary>
        /// Returns null when no member is signed in; otherwise it matches the hardware Id against
        /// Device.DeviceId for the current member, so one device can have separate rows per member.
        /// </summary>
        private Device GetSavedDevice(IDevice device)
        {
            var member = Member;
            if (member == null)
            {
                return null;
            }
            return UnitOfWork.Query<Device>().FirstOrDefault(d => d.DeviceId == device.Id && d.MemberId == member.Id);
        }

        public IAccessor Accessor { get; }

        public IDeviceService DeviceService => _deviceService ?? (_deviceService = Accessor.Get<IDeviceService>());

        public IMemberService MemberService => _memberService ?? (_memberService = Accessor.Get<IMemberService>());

        /// <summary>
        /// Unlike the services this is not cached: each lookup reads the current member, so a
        /// member switch affects the next restore.
        /// </summary>
        public Member Member => MemberService.CurrentMember;

        public IModelCache<TrainerSettingsModel> TrainerSettingsModelCache =>
            _trainerSettingsModelCache ?? (_trainerSettingsModelCache = Accessor.Get<IModelCache<TrainerSettingsModel>>());

        public IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = Accessor.Get<IUnitOfWork>());
    }
}
