/*
 * Contract shared by all devices: identity and network, Connect and Disconnect, registration with
 * IDeviceController instances, and observable streams for state, device information, signal
 * strength, battery, pedal data, rider position and version changes.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Client.Interfaces
{
    public interface IDevice
    {
        string Id { get; }

        string Name { get; }

        /// <summary>
        /// Obsolete, so each use warns at compile time;
        /// DualbandDetectorForAntDeviceFriendlyNameInBluetoothName still reads FriendlyId from ANT
        /// devices.
        /// </summary>
        [Obsolete]
        string FriendlyId { get; }

        bool SupportsBatteryLevel { get; }

        IDeviceInformation DeviceInformation { get; }

        NetworkType Network { get; }

        IObservable<UserFriendlyNetworkType> UserFriendlyNetwork { get; }

        void Connect();

        void Disconnect();

        /// <summary>
        /// IDeviceController declares the matching RegisterDevice and DeregisterDevice, which take
        /// a device rather than a controller.
        /// </summary>
        void DeregisterController(IDeviceController deviceController);

        void RegisterController(IDeviceController deviceController);

        /// <summary>
        /// Takes an RSSI reading from outside the device; the parameter is int?, so null is
        /// accepted.
        /// </summary>
        void NotifyRssiDataReceived(int? value);

        DeviceState State { get; }

        IObservable<IDeviceInformation> DeviceInformationChanged { get; }

        IObservable<IDevice> DeviceStateChanged { get; }

        IObservable<int?> SignalStrength { get; }

        IObservable<double?> BatteryLevel { get; }

        IObservable<PedalForceAngleSummary> PedalForceAngle { get; }

        IObservable<double?> PedalPowerRightBalance { get; }

        IObservable<RiderPosition?> RiderPosition { get; }

        IObservable<string> HardwareVersionChanged { get; }
        IObservable<string> SoftwareVersionChanged { get; }
    }
}
