/*
 * Represents a device reached through a Bluegiga adapter. It tracks whether the user wants a
 * connection and reconciles that wish with state reports from the adapter. Connect and Disconnect
 * record the wish in _userWantsConnection and hand the request to the adapter. The HardwareOn
 * callbacks then read that flag to pick a base-class transition, or ask the adapter to disconnect
 * when a link forms that is no longer wanted. The flag is the only state the two paths share.
 */
using System;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga
{
    public abstract class AbstractBluegigaDevice : AbstractBlueDevice
    {
        public static readonly byte[] NotUsed = new byte[2];

        private readonly IBluegigaAdapter _hardwareConnector;
        /// <summary>
        /// True between Connect and Disconnect. It starts false, so callbacks that arrive before
        /// any Connect lead towards disconnected.
        /// </summary>
        private bool _userWantsConnection;

        protected AbstractBluegigaDevice(string id, IDeviceService deviceService, IBluegigaAdapter hardwareConnector,
                                         string name, SensorType sensorType, DeviceCategory deviceCategory,
                                         IDeviceScheduler deviceScheduler)
            : base(id, deviceService, name, NetworkType.Bluegiga, sensorType, deviceCategory, deviceScheduler)
        {
            if (hardwareConnector == null)
            {
                throw new ArgumentNullException(nameof(hardwareConnector));
            }
            _hardwareConnector = hardwareConnector;

            // Placeholders until something assigns the real values.
            SerialNumber = "N/A";
            FirmwareVersion = "N/A";
        }

        protected override string ExtraLogInformation()
        {
            return $"sensorType:{DeviceInformation?.SensorType}, deviceCategory:{DeviceInformation?.DeviceCategory}";
        }

        public void HardwareOnWaitingToCreateChannel()
        {
            if (_userWantsConnection)
            {
                TransitionToConnecting();
            }
            else
            {
                TransitionToDisconnected();
            }
        }

        public void HardwareOnCreatingChannel()
        {
            if (_userWantsConnection)
            {
                TransitionToConnecting();
            }
            else
            {
                TransitionToDisconnecting();
            }
        }

        /// <summary>
        /// When the link is no longer wanted, the adapter is told to disconnect instead of this
        /// method changing state.
        /// </summary>
        public void HardwareOnInitializingChannel()
        {
            if (!_userWantsConnection)
            {
                _hardwareConnector.DisconnectDevice(this);
            }
            else
            {
                TransitionToConnecting();
            }
        }

        public void HardwareOnConnected()
        {
            if (_userWantsConnection)
            {
                TransitionToConnected();
            }
            else
            {
                _hardwareConnector.DisconnectDevice(this);
            }
        }

        /// <summary>
        /// A drop becomes Interrupted only if the user still wants the link and the adapter says a
        /// retry is possible; any other drop is final.
        /// </summary>
        internal void HardwareOnDisconnected(bool canRetryConnection)
        {
            if (_userWantsConnection && canRetryConnection)
            {
                TransitionToInterrupted();
            }
            else
            {
                TransitionToDisconnected();
            }
        }

        public override string FriendlyId
        {
            get { return null; }
        }

        public byte AddressType { get; set; }

        public string FirmwareVersion { get; set; }

        public byte[] RawId { get; set; }

        public string SerialNumber { get; set; }

        public override void Connect()
        {
            // Set before calling the adapter so that state callbacks raised from this point on
            // already see the new wish.
            _userWantsConnection = true;
            _hardwareConnector.ConnectDevice(this);
        }

        public override void Disconnect()
        {
            _userWantsConnection = false;
            _hardwareConnector.DisconnectDevice(this);
        }
    }
}
