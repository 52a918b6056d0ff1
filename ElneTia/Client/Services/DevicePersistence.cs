/*
 * Stores per-member device records, calibrations, trainer choices and ANT identity data through a
 * unit of work, and exposes some of them as observables fed by the message bus. Most methods
 * resolve a Device by string device id plus member id through GetDevice, which keeps a one-entry
 * cache, then change it and Save and Commit. ANT manufacturer and model ids arrive through the
 * listener callbacks, are kept in a CachedDevice keyed by device id, and become a reported name
 * pushed to each member's Device row whose custom name is still generated. Custom names stay
 * unique per member through a numeric suffix, which IsDeviceNameUserDefined tells apart from typed
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Messages;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Serves both as the persistence service and as the receiver of ANT identity changes, so name
    /// updates driven by hardware go through the same unit of work as user edits.
    /// </summary>
    public class DevicePersistence : IDevicePersistence, IAntDeviceIdentityChangedListener
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMessageBus _bus;
        /// <summary>
        /// One-entry cache for GetDevice; it holds whatever the last lookup returned, including
        /// null after a miss.
        /// </summary>
        private Device _mostRecentlyAccessedDevice;

        public DevicePersistence(IUnitOfWork unitOfWork, IMessageBus bus)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        }

        /// <summary>
        /// Returns the cached entity when both device id and member id match, so repeated calls for
        /// the same pair skip the query and hand back the same object instance.
        /// </summary>
        public Device GetDevice(string deviceId, int memberId)
        {
            Device device = _mostRecentlyAccessedDevice;
            if (device == null || device.DeviceId != deviceId || device.MemberId != memberId)
            {
                device = _unitOfWork.Query<Device>()
                    .FirstOrDefault(d => d.DeviceId == deviceId && d.MemberId == memberId);
            }

            // Overwritten on every call, hit or miss; a miss stores null, so the next call for any
            // pair queries again.
            _mostRecentlyAccessedDevice = device;
            return device;
        }

        /// <summary>
        /// Calibrations are linked to the Device entity's integer Id, not to the string device id,
        /// so the Device row is resolved first and null is returned when the member has none.
        /// </summary>
        public Calibration GetLastCalibration(IDevice device, int memberId)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Device savedDevice = this.GetDevice(device.Id, memberId);
            if (savedDevice == null)
            {
                return null;
            }

            // Sorting by Updated descending before FirstOrDefault picks the newest calibration for
            // this device and member.
            return this._unitOfWork.Query<Calibration>()
                .OrderByDescending(c => c.Updated)
                .FirstOrDefault(c => c.DeviceId == savedDevice.Id && c.MemberId == memberId);
        }

        /// <summary>
        /// Convenience overload that validates the member and delegates with its Id.
        /// </summary>
        public Calibration GetLastCalibration(IDevice device, Member member)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (member == null)
            {
                throw new ArgumentNullException(nameof(member));
            }

            return GetLastCalibration(device, member.Id);
        }

        public Trainer GetTrainer(int id)
        {
            return this._unitOfWork.Query<Trainer>().SingleOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Entries with a null Name are excluded and the rest are sorted by name.
        /// </summary>
        public Trainer[] GetTrainersByParentId(int? parentId)
        {
            return this._unitOfWork.Query<Trainer>()
                .Where(x => x.ParentId == parentId && x.Name != null)
                .OrderBy(x => x.Name)
                .ToArray();
        }

        /// <summary>
        /// Walks parent links from a leaf trainer up to the root, then orders them top-down. For
        /// leaf C whose parent is B, whose parent A has no ParentId, the list grows to [C, B, A],
        /// is reversed to [A, B, C], and yields Manufacturer A, Model B, ResistanceLevel C.
        /// </summary>
        public TrainerHierarchy GetTrainerHierarchyFromBottomUp(Trainer trainer)
        {
            if (trainer == null)
            {
                throw new ArgumentNullException(nameof(trainer));
            }

            // Requiring a parent guarantees the list holds at least two trainers, so the indexes 0
            // and 1 used below always exist.
            if (!trainer.ParentId.HasValue)
            {
                throw new ArgumentException("You must pass in a trainer with a non-null parent id. The passed in trainer should be at the bottom of the hierarchy.");
            }

            var trainers = new List<Trainer>
            {
                trainer
            };

            while (trainers.Last().ParentId.HasValue)
            {
                var parentTrainer = this.GetTrainer(trainers.Last().ParentId.Value);
                // A broken parent link aborts the whole walk with null instead of a partial
                // hierarchy.
                if (parentTrainer == null)
                {
                    return null;
                }

                trainers.Add(parentTrainer);
            }

            trainers.Reverse();

            var hierarchyByLevel = new TrainerHierarchy
            {
                Manufacturer = trainers[0],
                Model = trainers[1]
            };

            // ResistanceLevel is filled only for exactly three levels; with two it stays null, and
            // with four or more only the top two levels are used.
            if (trainers.Count == 3)
            {
                hierarchyByLevel.ResistanceLevel = trainers[2];
            }

            return hierarchyByLevel;
        }

        /// <summary>
        /// Pairing is the flag that GetDevicesConfiguredToAutoconnect filters on; false means no
        /// Device row exists for this member.
        /// </summary>
        public bool PairDevice(string deviceId, int memberId)
        {
            Device device = this.GetDevice(deviceId, memberId);
            if (device == null)
            {
                return false;
            }

            device.Paired = true;
            this.SaveDevice(device);
            return true;
        }

        /// <summary>
        /// Adds a new Calibration row for each call rather than updating an earlier one;
        /// GetLastCalibration then picks the newest by Updated. Returns false without writing when
        /// the member has no Device row.
        /// </summary>
        public bool SaveCalibrationResult(
            byte autoZeroStatus,
            int? offset,
            float? temperature,
            float? time,
            DateTime updated,
            IDevice device,
            int memberId)
        {
            Device entity = this.GetDevice(device.Id, memberId);
            if (entity == null)
            {
                return false;
            }

            this._unitOfWork.Create<Calibration>(
                c =>
                {
                    c.AutoZeroStatus = autoZeroStatus;
                    // Stores the entity's integer key, matching the lookup in GetLastCalibration.
                    c.DeviceId = entity.Id;
                    c.MemberId = memberId;
                    c.Offset = offset;
                    c.Temperature = temperature;
                    c.Time = time;
                    c.Updated = updated;
                });

            this._unitOfWork.Commit();
            return true;
        }

        private void SaveDevice(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this._unitOfWork.Save<Device, int>(device);
            this._unitOfWork.Commit();
        }

        /// <summary>
        /// A null trainer clears the member's TrainerId rather than failing.
        /// </summary>
        public void SaveTrainer(Member member, Trainer trainer)
        {
            if (member == null)
            {
                throw new ArgumentNullException(nameof(member));
            }

            member.TrainerId = trainer?.Id;
            this._unitOfWork.Save<Member, int>(member);
            this._unitOfWork.Commit();
        }

        /// <summary>
        /// Mirror of PairDevice; false when no Device row exists.
        /// </summary>
        public bool UnPairDevice(string deviceId, int memberId)
        {
            Device device = this.GetDevice(deviceId, memberId);
            if (device == null)
            {
                return false;
            }

            device.Paired = false;
            this.SaveDevice(device);
            return true;
        }

        /// <summary>
        /// Emits the current ANT manufacturer and model ids first, then again each time a
        /// CachedDevice with this id is persisted on the bus. The starting value is read when this
        /// method is called, not on subscription, and becomes a pair of nulls if no CachedDevice
        /// exists yet.
        /// </summary>
        public IObservable<Tuple<int?, int?>> GetDeviceAntManufacturerAndModelId(string deviceId)
        {
            CachedDevice ownerDevice = this._unitOfWork.Query<CachedDevice>().FirstOrDefault(cd => cd.Id == deviceId);
            return this._bus.OfType<EntityPersistedMessage<CachedDevice>>()
                .Where(epm => epm.Entity.Id == deviceId)
                .Select(epm => epm.Entity)
                .StartWith(ownerDevice)
                .Select(cd => new Tuple<int?, int?>(cd?.AntManufacturerId, cd?.AntModelId));
        }

        /// <summary>
        /// Idempotent: an existing row for this device and member is left untouched, including its
        /// name and pairing.
        /// </summary>
        public void EnsureUserDeviceIsCreated(IDeviceInformation deviceInformation, int memberId)
        {
            if (this._unitOfWork.Query<Device>().Any(d => d.DeviceId == deviceInformation.Id && d.MemberId == memberId))
            {
                // device already persisted
                return;
            }

            // Computed before creation so the new row cannot collide with itself in the uniqueness
            // query.
            string uniqueName = GetUniqueFormOfReportedName(deviceInformation.Name, memberId);
            _unitOfWork.Save<Device, int>(_unitOfWork.Create<Device>(d =>
            {
                d.DeviceId = deviceInformation.Id;
                d.MemberId = memberId;
                d.NetworkType = deviceInformation.Network;
                d.SensorType = deviceInformation.SensorType;
                d.ReportedName = deviceInformation.Name;
                d.CustomName = uniqueName;
                d.Paired = false;
            }));

            this._unitOfWork.Commit();
        }

        /// <summary>
        /// The first ToArray runs the query before DeviceInformation objects are built, so that
        /// construction happens in memory.
        /// </summary>
        public IEnumerable<IDeviceInformation> GetDevicesConfiguredToAutoconnect(int memberId)
        {
            return this._unitOfWork.Query<Device>().Where(x => x.MemberId == memberId && x.Paired).ToArray()
                .Select(d => new DeviceInformation(d))
                .ToArray();
        }

        /// <summary>
        /// The starting value falls back from CustomName to ReportedName to "unknown"; later values
        /// are the raw CustomName from each persisted Device message for this device and member.
        /// </summary>
        public IObservable<string> GetDeviceCustomName(string deviceId, int memberId)
        {
            Device device = this.GetDevice(deviceId, memberId);
            string name;
            if (device == null)
            {
                TrackingLastFileLogger.Log($"Recoverable error: GetDeviceCustomName did not find Device for device.id:{deviceId}, user:{memberId}", this.GetType().Name);
                name = "unknown";
            }
            else
            {
                name = device.CustomName;
                if (string.IsNullOrEmpty(name))
                {
                    name = device.ReportedName;
                }
            }

            return _bus.OfType<EntityPersistedMessage<Device>>()
                .Where(m => deviceId == m.Entity.DeviceId && memberId == m.Entity.MemberId)
                .Select(m => m.Entity.CustomName)
                .StartWith(name);
        }

        /// <summary>
        /// The CachedDevice is written only when the manufacturer id actually changes, but the
        /// reported name is reapplied on every call, using whatever model id is already cached,
        /// which may still be null.
        /// </summary>
        public void OnAntManufacturerIdChanged(IDevice device, int manufacturerId)
        {
            CachedDevice cachedDevice = this.GetOrCreateCachedDevice(device.Id);
            if (cachedDevice.AntManufacturerId != manufacturerId)
            {
                cachedDevice.SensorType = device.DeviceInformation.SensorType;
                cachedDevice.AntManufacturerId = manufacturerId;
                this._unitOfWork.Save<CachedDevice, string>(cachedDevice);
                this._unitOfWork.Commit();
            }

            ApplyReportedNameForAntIdentity(
                device,
                cachedDevice.SensorType,
                cachedDevice.AntManufacturerId,
                cachedDevice.AntModelId);
        }

        /// <summary>
        /// Same flow as OnAntManufacturerIdChanged, for the model id; without a cached manufacturer
        /// id the lookup yields null and no name is applied.
        /// </summary>
        public void OnAntModelIdChanged(IDevice device, int modelId)
        {
            CachedDevice cachedDevice = this.GetOrCreateCachedDevice(device.Id);
            if (cachedDevice.AntModelId != modelId)
            {
                cachedDevice.SensorType = device.DeviceInformation.SensorType;
                cachedDevice.AntModelId = modelId;
                this._unitOfWork.Save<CachedDevice, string>(cachedDevice);
                this._unitOfWork.Commit();
            }

            ApplyReportedNameForAntIdentity(
                device,
                cachedDevice.SensorType,
                cachedDevice.AntManufacturerId,
                cachedDevice.AntModelId);
        }

        /// <summary>
        /// An empty name means resetting to a generated name: that happens only when a reported
        /// name exists and the current custom name counts as user-defined; otherwise nothing
        /// changes. A non-empty name is stored verbatim without any uniqueness check.
        /// </summary>
        public void SetCustomName(string deviceId, int memberId, string name)
        {
            Device savedDevice = this.GetDevice(deviceId, memberId);
            if (savedDevice == null)
            {
                TrackingLastFileLogger.Log(
                    $"Recoverable error: SetCustomName called but Device was not found in sqlite (deviceId:{deviceId}, memberId:{memberId}) ",
                    this.GetType().Name);
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                if (string.IsNullOrEmpty(savedDevice.ReportedName)
                    || !IsDeviceNameUserDefined(savedDevice.CustomName, savedDevice.ReportedName))
                {
                    return;
                }

                savedDevice.CustomName = GetUniqueFormOfReportedName(savedDevice.ReportedName, memberId);
            }
            else
            {
                savedDevice.CustomName = name;
            }

            _unitOfWork.Save<Device, int>(savedDevice);
            _unitOfWork.Commit();
        }

        /// <summary>
        /// Silently ignores unknown devices, unlike SetCustomName which logs.
        /// </summary>
        public void PreferOutputCadenceOnly(string deviceId, int memberId, bool outputCadenceOnly)
        {
            Device device = this.GetDevice(deviceId, memberId);
            if (device == null)
            {
                return;
            }

            device.OnlyOutputCadence = outputCadenceOnly;
            this.SaveDevice(device);
        }

        /// <summary>
        /// Appends an increasing number until no Device of this member has that custom name. With
        /// reported name "Bike" and existing names "Bike" and "Bike 2", it tries "Bike", then "Bike
        /// 2", and returns "Bike 3".
        /// </summary>
        private string GetUniqueFormOfReportedName(string reportedName, int memberId)
        {
            string uniqueName = reportedName;
            int i = 2;
            while (_unitOfWork.Query<Device>().FirstOrDefault(d => d.CustomName == uniqueName && d.MemberId == memberId) != null)
            {
                uniqueName = $"{reportedName} {i++}";
            }

            return uniqueName;
        }

        /// <summary>
        /// After creating and committing the row, it is queried back so the caller works with the
        /// stored entity; Single throws if the query does not find exactly one match.
        /// </summary>
        private CachedDevice GetOrCreateCachedDevice(string deviceId)
        {
            CachedDevice device = _unitOfWork.Query<CachedDevice>().FirstOrDefault(cd => cd.Id == deviceId);
            if (device != null)
            {
                return device;
            }

            _unitOfWork.Create<CachedDevice>(c =>
            {
                c.Id = deviceId;
            });

            _unitOfWork.Commit();
            return _unitOfWork.Query<CachedDevice>().Single(cd => cd.Id == deviceId);
        }

        private void ApplyReportedNameForAntIdentity(
            IDevice device,
            Shared.Services.Interfaces.Enums.SensorType sensorType,
            int? antManufacturerId,
            int? antModelId)
        {
            // A null result means the identity is not yet enough to name the device, and existing
            // names are left as they are.
            string reportedName = LookupDeviceName(device, sensorType, antManufacturerId, antModelId);
            TrackingLastFileLogger.Log($"ApplyReportedNameForAntIdentity called for device:{device.Id}, manufacturer:{antManufacturerId}, model:{antModelId} produced reported name:{reportedName}.", this.GetType().Name);
            if (reportedName != null)
            {
                ApplyReportedName(device, reportedName);
            }
        }

        /// <summary>
        /// Updates every member's row for this device whose reported name differs. Rows with a
        /// user-defined custom name are skipped; the others get the new reported name and a fresh
        /// unique custom name within their own member, each committed separately.
        /// </summary>
        private void ApplyReportedName(IDevice device, string reportedName)
        {
            foreach (Device currentDevice in _unitOfWork.Query<Device>()
                .Where(d => d.DeviceId == device.Id && d.ReportedName != reportedName).ToArray())
            {
                if (!IsDeviceNameUserDefined(currentDevice.CustomName, currentDevice.ReportedName))
                {
                    currentDevice.ReportedName = reportedName;
                    currentDevice.CustomName = GetUniqueFormOfReportedName(reportedName, currentDevice.MemberId);
                    _unitOfWork.Save<Device, int>(currentDevice);
                    _unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Prefers a model-specific name from DeviceDetail matching sensor type and both ANT ids;
        /// otherwise builds the manufacturer name, a space and the device's own information name,
        /// so manufacturer M and device name N give "M N". No manufacturer id, or no known
        /// manufacturer, gives null.
        /// </summary>
        private string LookupDeviceName(IDevice device, Shared.Services.Interfaces.Enums.SensorType sensorType, int? antManufacturerId, int? antModelId)
        {
            if (antManufacturerId == null)
            {
                return null;
            }

            if (antModelId != null)
            {
                DeviceDetail modelDetail = _unitOfWork.Query<DeviceDetail>().FirstOrDefault(d => d.SensorType == sensorType && d.AntManufacturerId == antManufacturerId && d.AntModelId == antModelId);
                if (!string.IsNullOrWhiteSpace(modelDetail?.Name))
                {
                    return modelDetail.Name;
                }

                // The missing-model log is skipped for manufacturer id 15 only.
                if (antManufacturerId != 15)
                {
                    TrackingLastFileLogger.Log($"No model specific named for device with manufacturerId:{antManufacturerId} and modelId:{antModelId}.", "DeviceDetail");
                }
            }

            AntManufacturer antManufacturer = _unitOfWork.Query<AntManufacturer>().FirstOrDefault(d => d.Id == antManufacturerId);
            if (antManufacturer != null)
            {
                string nameFromManufacturer = antManufacturer.Name + " " + device.DeviceInformation.Name;
                if (nameFromManufacturer != null)
                {
                    return nameFromManufacturer;
                }
            }

            return null;
        }

        /// <summary>
        /// Treats a custom name as generated when it is the reported name followed only by optional
        /// whitespace and digits. For reported name "Bike": "Bike" and "Bike 2" are generated (the
        /// empty remainder passes All), while "My Bike" and "Bike Blue" are user-defined. A null on
        /// either side counts as not user-defined.
        /// </summary>
        public static bool IsDeviceNameUserDefined(string customName, string reportedName)
        {
            if (customName == null || reportedName == null)
            {
                return false;
            }

            if (!customName.StartsWith(reportedName))
            {
                return true;
            }

            return !customName.Substring(reportedName.Length).Trim().ToCharArray().All(char.IsDigit);
        }

        /// <summary>
        /// Moves a member's naming, pairing and trainer settings from a device whose signal was
        /// lost to a newly found one reported for the same hardware on another band. Changes are
        /// made on the tracked entities and committed once at the end.
        /// </summary>
        public void UpdateSettingsForDualbandDeviceTransition(string lostDeviceId, string discoveredDeviceId, int memberId)
        {
            // Get both the device we lost signal from and the one we just discovered
            Device lostDevice = this.GetDevice(lostDeviceId, memberId);
            // Both lookups share the one-entry cache, so after this line it holds the discovered
            // device.
            Device discoveredDevice = this.GetDevice(discoveredDeviceId, memberId);

            // We can't do anything if we didn't discover the device we lost signal from still
            if (lostDevice == null || discoveredDevice == null)
            {
                return;
            }

            // Transfer the custom name to the new device
            if (IsDeviceNameUserDefined(lostDevice.CustomName, lostDevice.ReportedName) &&
                !IsDeviceNameUserDefined(discoveredDevice.CustomName, discoveredDevice.ReportedName))
            {
                // The name is copied only when the target still carries a generated name, so a
                // name the user already gave the new device is kept.
                discoveredDevice.CustomName = lostDevice.CustomName;
            }

            // if the lost device was paired when we lost signal, assume the trainer is still there and pair the new device
            if (lostDevice.Paired && !discoveredDevice.Paired)
            {
                discoveredDevice.Paired = true;

                // Get the TrainerSettings (control options) from lost device and assign to the new device.
                var lostDeviceTrainerSettings = GetTrainerSettings(lostDevice);
                if (lostDeviceTrainerSettings != null)
                {
                    // New settings start with PowerMatch Auto but are immediately overwritten with
                    // the lost device's values.
                    var discoveredDeviceTrainerSettings = GetTrainerSettings(discoveredDevice) ?? _unitOfWork.Create<TrainerSettings>(x =>
                    {
                        x.DeviceId = discoveredDevice.Id;
                        x.MemberId = memberId;
                        x.PowerMatch = Devices.Client.Interfaces.Enum.PowerMatch.Auto;
                    });

                    // Mode, offset and PowerMatch are copied over, whether the settings row
                    // already existed or was just created.
                    discoveredDeviceTrainerSettings.Mode = lostDeviceTrainerSettings.Mode;
                    discoveredDeviceTrainerSettings.Offset = lostDeviceTrainerSettings.Offset;
                    discoveredDeviceTrainerSettings.PowerMatch = lostDeviceTrainerSettings.PowerMatch;
                }

                var lostDeviceInrideSettings = GetInrideSettings(lostDevice);
                if (lostDeviceInrideSettings != null)
                {
                    var discoveredDeviceInrideSettings = GetInrideSettings(discoveredDevice);
                    // A settings row is created for the new device only when the lost device had
                    // one to copy from.
                    discoveredDeviceInrideSettings = discoveredDeviceInrideSettings ?? _unitOfWork.Create<InrideSettings>((settings) =>
                    {
                        settings.DeviceId = discoveredDevice.Id;
                        settings.MemberId = memberId;
                    });
                    discoveredDeviceInrideSettings.HasProFlywheel = lostDeviceInrideSettings.HasProFlywheel;
                }
            }

            // Unpair the lost device
            lostDevice.Paired = false;

            // The lost device is unpaired even when nothing else was transferred.
            _unitOfWork.Commit();

            // Settings are matched by the Device entity's integer Id only, not by member.
            TrainerSettings GetTrainerSettings(Device device)
            {
                return _unitOfWork.Query<TrainerSettings>().FirstOrDefault(x => x.DeviceId == device.Id);
            }

            InrideSettings GetInrideSettings(Device device)
            {
                return _unitOfWork.Query<InrideSettings>().FirstOrDefault(x => x.DeviceId == device.Id);
            }
        }
    }

    /// <summary>
    /// Trainer levels from top to bottom as filled by GetTrainerHierarchyFromBottomUp;
    /// ResistanceLevel may be null.
    /// </summary>
    public class TrainerHierarchy
    {
        public Trainer Manufacturer { get; set; }

        public Trainer Model { get; set; }

        public Trainer ResistanceLevel { get; set; }
    }
}
