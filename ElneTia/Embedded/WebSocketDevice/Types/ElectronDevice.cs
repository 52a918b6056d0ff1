/*
 * Wraps a client device as a flat, serializable view for messages: network types, trainer
 * settings, ANT timeout and Bluetooth advertising name are captured once in the constructor, while
 * id, name, state and the capability flags are read from the wrapped device on each access.
 * Capability flags come from type checks against device interfaces, so the features reported
 * follow from which interfaces the device class implements. Construction enforces two trainer
 * rules and throws if a trainer device breaks them.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using ITrainerMode = ElneTia.Devices.Client.Interfaces.Devices.ITrainerMode;

namespace ElneTia.Embedded.WebSocketDevice.Types
{
    public class ElectronDevice
    {
        private readonly IDevice _device;

        public ElectronDevice(IDevice device)
        {
            _device = device;

            ActualNetworkType = _device.Network;
            // MostRecent(default) yields the latest value of the observable, or the default if
            // none has arrived yet, and First takes that one value without waiting for more.
            NetworkType = _device.UserFriendlyNetwork.MostRecent(default).First();

            // Non-trainer devices leave DefaultErgPower and TrainerTimeOffset at 0 and
            // SupportedModes and DefaultTestMode null.
            if (device is ITrainerDevice trainerDevice)
            {
                DefaultErgPower = trainerDevice.DefaultErgPower;
                SupportedModes = trainerDevice.SupportedModes;
                DefaultTestMode = trainerDevice.DefaultTestMode;
                TrainerTimeOffset = trainerDevice.TrainerTimeOffset;
            }

            if (IsTrainerDevice)
            {
                const string invariantErrorMessage = "Trainer device invariant error: all trainer devices are assumed to";
                // For example, a trainer whose SupportedModes lacks Erg, or whose default test
                // mode is Erg, makes the constructor throw; both values must be non-null for a
                // trainer.
                if (!SupportedModes.Contains(TrainerMode.Erg))
                    throw new Exception($"{invariantErrorMessage} support at least erg.");
                if (DefaultTestMode.Mode != TrainerMode.Resistance && DefaultTestMode.Mode != TrainerMode.Standard)
                    throw new Exception($"{invariantErrorMessage} have a default test mode of resistance or starant.");
            }

            // Devices that are neither ANT nor Bluetooth devices leave the timeout at 0 and the
            // advertising name null.
            if (device is AbstractAntDevice antDevice)
            {
                var timeoutSeconds = antDevice.ProductIdentificationTimeoutInSeconds;
                AntProductIdentificationTimeoutInSeconds = timeoutSeconds;
            }

            if (device is AbstractBluetoothDevice bluetoothDevice)
            {
                // 'AdvertisingName' is declared on <see cref="AbstractBluetoothDevice"/>, but not IDevice, so it's not
                // directly available to handle here.
                var advertisingName = bluetoothDevice.AdvertisingName;
                BluetoothAdvertisingName = advertisingName;
            }
        }

        /// <summary>
        /// Read live from the wrapped device on each access, like the other expression-bodied
        /// members below.
        /// </summary>
        public string Id => _device.Id;

        public string Name => _device.DeviceInformation.Name;

        public string FriendlyId => _device.FriendlyId;

        public UserFriendlyNetworkType NetworkType { get; }

        public NetworkType ActualNetworkType { get; }

        public SensorType SensorType => _device.DeviceInformation.SensorType;

        public DeviceState State => _device.State;

        public bool PowerSupported => _device is IPowerDevice;

        public bool SpeedSupported => _device is ISpeedDevice;

        public bool CadenceSupported => _device is ICadenceDevice;

        public bool HeartRateSupported => _device is IHeartRateDevice;

        public bool IsTrainerDevice => _device is ITrainerDevice;

        public bool ZeroCalibrationSupported => _device is IZeroCalibratable;

        public bool SpindownCalibrationSupported => _device is ISpindownCalibratable;

        public bool TiltSupported => _device is ITiltDevice;

        public bool OptionalCadenceOnly => _device is IOptionalCadenceOnlyDevice;

        /// <summary>
        /// Always false, unlike OptionalCadenceOnly which checks an interface.
        /// </summary>
        public bool OptionalHeartRateOnly => false;

        /// <summary>
        /// Null when the device is not calibratable; otherwise the device's own flag.
        /// </summary>
        public bool? IsCalibrationSupported => (_device as ICalibratable)?.IsCalibrationSupported;

        /// <summary>
        /// Null unless the device implements ISpeedCalibratable.
        /// </summary>
        public float? SpindownCalibrationReadySpeed => (_device as ISpeedCalibratable)?.CalibrateReadySpeed;

        /// <summary>
        /// The runtime class name, so renaming a device class changes the value sent to clients.
        /// </summary>
        public string DeviceType => _device.GetType().Name;

        public int DefaultErgPower { get; }

        public TrainerMode[] SupportedModes { get; }

        public ITrainerMode DefaultTestMode { get; }

        public int TrainerTimeOffset { get; }

        public bool RequiresRiderWeight => _device is IRequiresRiderWeight;

        public bool RequiresWheelCircumference => _device is IHasWheelCircumference;

        public int AntProductIdentificationTimeoutInSeconds { get; }
        
        public string BluetoothAdvertisingName { get; }
    }
}
