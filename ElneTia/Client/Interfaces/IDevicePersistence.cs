/*
 * Persists device state for each member: pairing, custom names, calibrations, trainer choice and
 * autoconnect settings. Most calls take a device id string together with a member id, so one
 * device can carry different settings for different members. Trainers form a hierarchy through
 * parent ids, which can be read from a given trainer upward. Custom names and manufacturer data
 * come back as observables rather than direct values.
 */
using System;
using System.Collections.Generic;
using ElneTia.Client.Domain;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IDevicePersistence
    {
        Device GetDevice(string deviceId, int memberId);
        Calibration GetLastCalibration(IDevice device, int memberId);
        Calibration GetLastCalibration(IDevice device, Member member);
        Trainer GetTrainer(int trainerId);
        /// <summary>
        /// Accepts null as parentId.
        /// </summary>
        Trainer[] GetTrainersByParentId(int? parentId);
        TrainerHierarchy GetTrainerHierarchyFromBottomUp(Trainer trainer);
        bool PairDevice(string deviceId, int memberId);
        bool SaveCalibrationResult(byte autoZeroStatus, int? offset, float? temperature, float? time, DateTime updated, IDevice device, int memberId);
        void SaveTrainer(Member member, Trainer trainer);
        bool UnPairDevice(string deviceId, int memberId);
        IObservable<string> GetDeviceCustomName(string deviceId, int memberId);
        IObservable<Tuple<int?, int?>> GetDeviceAntManufacturerAndModelId(string deviceId);
        void EnsureUserDeviceIsCreated(IDeviceInformation deviceInformation, int memberId);
        IEnumerable<IDeviceInformation> GetDevicesConfiguredToAutoconnect(int memberId);
        void SetCustomName(string deviceId, int memberId, string name);
        void PreferOutputCadenceOnly(string deviceId, int memberId, bool outputCadenceOnly);
        /// <summary>
        /// Moves a member's settings from a device id that was lost to a newly discovered one.
        /// </summary>
        void UpdateSettingsForDualbandDeviceTransition(string lostDeviceId, string discoveredDeviceId, int memberId);
    }
}
