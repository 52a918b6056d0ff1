/*
 * Hub for registered devices: RegisterDevice and DeregisterDevice change the set, GetDevices
 * queries it by device type, and the Has* checks report which kinds are present. Readings are
 * published as per-kind streams such as PowerUpdated, CadenceUpdated and SpeedUpdated, each
 * pairing a device with its value. It also holds trainer state (TrainerMode, tilt, wheel
 * circumference, rider weight), power-match settings and offsets, and user requests to play, pause
 * or change intensity.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDeviceController
    {
        IEnumerable<T> GetDevices<T>() where T : IDevice;

        void DeregisterDevice(IDevice device);

        bool HasPowerDevice();

        bool HasCadenceDevice();

        bool HasSpeedDevice();

        bool HasHeartRateDevice();

        bool HasPedalToPlayCapableDevices();

        void RegisterDevice(IDevice device);

        /// <summary>
        /// Nullable return, so callers must handle a null setting.
        /// </summary>
        PowerMatch? GetCurrentPowermatchSetting();

        /// <summary>
        /// Takes an int target power and a double target percent and returns an int offset.
        /// </summary>
        int CalculatePowerMatchOffset(int targetPower, double targetPercent);

        IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated { get; }

        /// <summary>
        /// Each tuple carries the controller, the device and a bool flag for the registration
        /// change.
        /// </summary>
        IObservable<Tuple<IDeviceController, IDevice, bool>> DeviceRegistrationChanged { get; }

        IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated { get; }

        IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated { get; }

        IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated { get; }

        IObservable<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>> PedalForceAngleUpdated { get; }

        IObservable<IDeviceUpdate<IPowerDevice, double?>> PedalPowerRightBalanceUpdated { get; }

        IObservable<IDeviceUpdate<IPowerDevice, RiderPosition?>> RiderPositionUpdated { get; }

        ITrainerMode TrainerMode { get; set; }

        double TiltPercentage { get; set; }

        void InitializeTilt();

        void ResetPowerMatch();

        /// <summary>
        /// Takes only a member id, while ITrainerModeManager.GetTestMode needs both a trainer
        /// device and a member id.
        /// </summary>
        void SetTrainerTestMode(int memberId);

        IObservable<ITrainerMode> TrainerModeChanged { get; }

        IObservable<bool> IsSpindownCalibratingChanged { get; }

        bool IsTrainerModeAvailable { get; }

        int TrainerTimeOffset { get; }

        void SetWheelCircumference(double value);

        void SetRiderWeight(double value);

        IObservable<Unit> PlayPauseToggleRequested { get; }
        
        IObservable<Unit> PlayRequested { get; }
        
        IObservable<Unit> PauseRequested { get; }

        IObservable<int> IntensityChangeRequested { get; }

        /// <summary>
        /// Exposes the ITrainerModeManager that fetches and saves test modes.
        /// </summary>
        ITrainerModeManager TrainerModeManager { get; }
    }
}
