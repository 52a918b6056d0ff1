/*
 * Base for Bluetooth devices that adds a shared set of common characteristics to each device's own
 * list. The constructor routes the common battery, manufacturer, hardware and software values into
 * the device's subjects and sets up a one-time identity log on first connection. Connecting and
 * leaving the connected state then start and stop every polling characteristic, the common ones
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using NetworkType = ElneTia.Devices.Client.Interfaces.Enum.NetworkType;
using SensorType = ElneTia.Shared.Services.Interfaces.Enums.SensorType;

namespace ElneTia.Devices.Platform.Blue
{
    public abstract class AbstractBlueDevice : AbstractDevice
    {
        /// <summary>
        /// The common characteristics are appended after the device-specific ones in
        /// AllCharacteristics, so they take part in polling start and stop.
        /// </summary>
        private readonly CommonCharacteristics _commonCharacteristics = new CommonCharacteristics();
        /// <summary>
        /// A ReplaySubject, so a subscriber that arrives after the name was read still receives
        /// every value published so far.
        /// </summary>
        private readonly ReplaySubject<string> _manufacturerNameSubject = new ReplaySubject<string>();

        protected AbstractBlueDevice(string id, IDeviceService deviceService, string name, NetworkType networkType, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler) : base(id, deviceService, name, networkType, sensorType, deviceCategory, deviceScheduler)
        {
            _commonCharacteristics.PublishBatteryLevelTo(BatteryLevelSubject);
            _commonCharacteristics.PublishManufacturerTo(_manufacturerNameSubject);
            _commonCharacteristics.PublishHardwareVersionTo(HardwareVersionSubject);
            _commonCharacteristics.PublishSoftwareVersionTo(SoftwareVersionSubject);

            _commonCharacteristics.LogDeviceInformationOnFirstConnection(DeviceStateChanged, ProductIdentificationTimeoutInSeconds, "BluetoothDeviceIdentity", ExtraLogInformation);
        }

        public ISubject<string> ManufacturerName => _manufacturerNameSubject;

        public IList<ICharacteristic> Characteristics { get; protected set; }
        /// <summary>
        /// Null-safe: before a subclass assigns Characteristics this yields only the common
        /// characteristics. It is rebuilt on each enumeration, so a later reassignment is picked
        /// up.
        /// </summary>
        public IEnumerable<ICharacteristic> AllCharacteristics => (Characteristics ?? Enumerable.Empty<ICharacteristic>()).Concat(_commonCharacteristics.Get());

        protected override bool TransitionToConnected()
        {
            // Polling starts only if the base transition succeeds. A refused transition leaves
            // every characteristic idle and returns false.
            if (!base.TransitionToConnected())
            {
                return false;
            }

            foreach (var characteristic in AllCharacteristics.OfType<IPollingReadCharacteristic>())
            {
                characteristic.OnDeviceConnected(_deviceScheduler);
            }

            return true;
        }

        protected override void OnLeavingConnectedState()
        {
            // The base state change runs first, then each polling characteristic is told the
            // device is gone.
            base.OnLeavingConnectedState();

            foreach (var characteristic in AllCharacteristics.OfType<IPollingReadCharacteristic>())
            {
                characteristic.OnDeviceDisconnected();
            }
        }

        protected abstract string ExtraLogInformation();
    }
}
