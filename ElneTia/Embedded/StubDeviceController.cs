/*
 * Implements IDeviceController with no hardware behind it. Device queries return nothing,
 * registration calls do nothing, and several observables complete at once without values. Most
 * other members throw UnexpectedDeviceControllerUsage naming the member, so any path that reaches
 * them fails at once rather than getting a default. TrainerMode reads null and discards writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Client;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Embedded
{
    public class StubDeviceController : IDeviceController
    {
        /// <summary>
        /// Always empty for every T; since RegisterDevice stores nothing, registering and then
        /// querying still yields nothing.
        /// </summary>
        public IEnumerable<T> GetDevices<T>() where T : IDevice
        {
            return Enumerable.Empty<T>();
        }

        public void RegisterDevice(IDevice device)
        {
        }

        public void DeregisterDevice(IDevice device)
        {
        }

        /// <summary>
        /// These throw instead of returning false, so callers cannot read the stub as simply having
        /// no devices.
        /// </summary>
        public bool HasPowerDevice() => throw new UnexpectedDeviceControllerUsage(nameof(HasPowerDevice));

        public bool HasCadenceDevice() => throw new UnexpectedDeviceControllerUsage(nameof(HasCadenceDevice));

        public bool HasSpeedDevice() => throw new UnexpectedDeviceControllerUsage(nameof(HasSpeedDevice));

        public bool HasHeartRateDevice() => throw new UnexpectedDeviceControllerUsage(nameof(HasHeartRateDevice));

        public bool HasPedalToPlayCapableDevices() => throw new UnexpectedDeviceControllerUsage(nameof(HasPedalToPlayCapableDevices));

        public PowerMatch? GetCurrentPowermatchSetting() => throw new UnexpectedDeviceControllerUsage(nameof(GetCurrentPowermatchSetting));

        public int CalculatePowerMatchOffset(int targetPower, double targetPercent) => throw new UnexpectedDeviceControllerUsage(nameof(CalculatePowerMatchOffset));

        /// <summary>
        /// Merely reading the property, for example in order to subscribe, throws; the message
        /// prefix "get " marks it as a property access.
        /// </summary>
        public IObservable<IDeviceUpdate<ICadenceDevice, int?>> CadenceUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(CadenceUpdated)}");

        /// <summary>
        /// Observable.Empty completes immediately with no values, so subscribing is harmless; the
        /// getter-only initialiser keeps one instance.
        /// </summary>
        public IObservable<Tuple<IDeviceController, IDevice, bool>> DeviceRegistrationChanged { get; } = Observable.Empty<Tuple<IDeviceController, IDevice, bool>>();

        public IObservable<IDeviceUpdate<IHeartRateDevice, int?>> HeartRateUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(HeartRateUpdated)}");

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(PowerUpdated)}");

        public IObservable<IDeviceUpdate<ISpeedDevice, double?>> SpeedUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(SpeedUpdated)}");

        public IObservable<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>> PedalForceAngleUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(PedalForceAngleUpdated)}");

        public IObservable<IDeviceUpdate<IPowerDevice, double?>> PedalPowerRightBalanceUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(PedalPowerRightBalanceUpdated)}");

        public IObservable<IDeviceUpdate<IPowerDevice, RiderPosition?>> RiderPositionUpdated => throw new UnexpectedDeviceControllerUsage($"get {nameof(RiderPositionUpdated)}");

        /// <summary>
        /// Setting and then getting still returns null.
        /// </summary>
        public ITrainerMode TrainerMode
        {
            get => null;
            set { }
        }

        public double TiltPercentage
        {
            // Both accessors pass the name of InitializeTilt, so the exception message names
            // InitializeTilt rather than TiltPercentage.
            get => throw new UnexpectedDeviceControllerUsage(nameof(InitializeTilt));
            set => throw new UnexpectedDeviceControllerUsage(nameof(InitializeTilt));
        }

        public void InitializeTilt() => throw new UnexpectedDeviceControllerUsage(nameof(InitializeTilt));
        public void ResetPowerMatch() => throw new UnexpectedDeviceControllerUsage(nameof(ResetPowerMatch));

        /// <summary>
        /// memberId is never read, since the call always throws.
        /// </summary>
        public void SetTrainerTestMode(int memberId) => throw new UnexpectedDeviceControllerUsage(nameof(SetTrainerTestMode));

        public IObservable<ITrainerMode> TrainerModeChanged { get; } = Observable.Empty<ITrainerMode>();

        public IObservable<bool> IsSpindownCalibratingChanged => throw new UnexpectedDeviceControllerUsage($"get {nameof(IsSpindownCalibratingChanged)}");

        public bool IsTrainerModeAvailable => throw new UnexpectedDeviceControllerUsage($"get {nameof(IsTrainerModeAvailable)}");

        public int TrainerTimeOffset => throw new UnexpectedDeviceControllerUsage($"get {nameof(TrainerTimeOffset)}");

        public void SetWheelCircumference(double value) => throw new UnexpectedDeviceControllerUsage(nameof(SetWheelCircumference));

        public void SetRiderWeight(double value) => throw new UnexpectedDeviceControllerUsage(nameof(SetRiderWeight));

        /// <summary>
        /// These request streams are also empty, so they never ask for play, pause or intensity
        /// changes.
        /// </summary>
        public IObservable<global::System.Reactive.Unit> PlayPauseToggleRequested { get; } = Observable.Empty<global::System.Reactive.Unit>();
        public IObservable<global::System.Reactive.Unit> PlayRequested { get; } = Observable.Empty<global::System.Reactive.Unit>();
        public IObservable<global::System.Reactive.Unit> PauseRequested { get; } = Observable.Empty<global::System.Reactive.Unit>();
        public IObservable<int> IntensityChangeRequested { get; } = Observable.Empty<int>();
        /// <summary>
        /// Reading this throws; no trainer mode manager is exposed.
        /// </summary>
        public ITrainerModeManager TrainerModeManager => throw new UnexpectedDeviceControllerUsage($"get {nameof(TrainerModeManager)}");

        /// <summary>
        /// Nested so its message embeds the stub's name, e.g. "StubDeviceController received
        /// unexpected call to get PowerUpdated".
        /// </summary>
        public class UnexpectedDeviceControllerUsage : Exception
        {
            public UnexpectedDeviceControllerUsage(string methodName) : base($"{nameof(StubDeviceController)} received unexpected call to {methodName}")
            {
            }
        }
    }
}
