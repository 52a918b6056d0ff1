/*
 * Base class for ANT devices reached through the Android connector manager. It records whether the
 * user wants the device connected and moves the device state in response to user calls and
 * hardware callbacks. Connect and disconnect requests are forwarded to the manager taken from the
 * shared creation parameters. The hardware callbacks check the user's intent: a tracked connector
 * marks the device connected, and a disconnect counts as an interruption, only while that intent
 * holds. Manufacturer, model and battery values are pushed into subjects that the base class owns.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.AndroidAnt;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using DeviceInfo = ElneTia.Devices.HAL.AndroidAnt.DeviceInfo;

namespace ElneTia.Devices.Platform.AndroidAnt
{
    public abstract class AbstractAntAndroidDevice : AbstractAntDevice
    {
        /// <summary>
        /// Identity supplied at creation: Id and Name go to the base constructor, and DeviceNumber
        /// is kept for FriendlyId.
        /// </summary>
        public class IdentityArgs
        {
            public string Id;
            public int DeviceNumber;
            public string Name;
        }

        /// <summary>
        /// Adds the Android connector manager to the shared parameters so that every device built
        /// with them can reach it.
        /// </summary>
        public class SharedCreationParameters : AbstractAntDevice.SharedCreationParameters
        {
            public readonly IAndroidAntDeviceConnectorManager AndroidAntDeviceConnectorManager;

            public SharedCreationParameters(IDeviceService deviceService, IDeviceScheduler deviceScheduler, IAntDeviceIdentityChangedListener antDeviceIdentityChangedListener, IAndroidAntDeviceConnectorManager androidAntDeviceConnectorManager)
                : base(deviceService, deviceScheduler, antDeviceIdentityChangedListener)
            {
                AndroidAntDeviceConnectorManager = androidAntDeviceConnectorManager;
            }
        }

        private readonly int _deviceNumber;
        private readonly IAndroidAntDeviceConnectorManager _antHardwareConnectorManager;

        protected AbstractAntAndroidDevice(SharedCreationParameters sharedParams, IdentityArgs identityArgs, SensorType sensorType, DeviceCategory deviceCategory)
            : base(sharedParams, identityArgs.Id, identityArgs.Name, NetworkType.Ant, sensorType, deviceCategory)
        {
            _deviceNumber = identityArgs.DeviceNumber;
            _antHardwareConnectorManager = sharedParams.AndroidAntDeviceConnectorManager;
        }

        /// <summary>
        /// Set by Connect and cleared by Disconnect; the hardware callbacks below check it before
        /// they change state.
        /// </summary>
        public bool UserIntendsToConnect { get; private set; }
        /// <summary>
        /// The device number as decimal text, so 12345 gives "12345".
        /// </summary>
        public override string FriendlyId => _deviceNumber.ToString();
        protected abstract override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController);

        public override void Connect()
        {
            UserIntendsToConnect = true;
            // The transition to connecting happens only from Disconnected or Interrupted;
            // the manager is called in every case.
            if (State == DeviceState.Disconnected || State == DeviceState.Interrupted)
            {
                TransitionToConnecting();
            }
            _antHardwareConnectorManager.ConnectDevice(this);
        }

        public override void Disconnect()
        {
            UserIntendsToConnect = false;
            // The transition to disconnecting applies only from Connecting, Connected or
            // Interrupted.
            if (State == DeviceState.Connecting || State == DeviceState.Connected || State == DeviceState.Interrupted)
            {
                TransitionToDisconnecting();
            }
            _antHardwareConnectorManager.DisconnectDevice(this);
        }

        /// <summary>
        /// Any state other than Disconnected, including Connecting, drops to Interrupted while the
        /// hardware searches.
        /// </summary>
        public void OnHardwareSearchingForDevice()
        {
            if (State != DeviceState.Disconnected)
            {
                TransitionToInterrupted();
            }
        }

        /// <summary>
        /// Without user intent, a tracked connector leaves the state unchanged.
        /// </summary>
        public void OnHardwareConnectorTracked()
        {
            if (UserIntendsToConnect)
            {
                TransitionToConnected();
            }
        }

        /// <summary>
        /// The device becomes Interrupted only when the user still wants it and the drop looks
        /// recoverable. Otherwise it goes to Disconnected, for example when the intent is true but
        /// the drop is not recoverable.
        /// </summary>
        public void OnAntHardwareConnectorDisconnected(bool disconnectSeemsRecoverable)
        {
            if (UserIntendsToConnect && disconnectSeemsRecoverable)
            {
                TransitionToInterrupted();
                return;
            }
            TransitionToDisconnected();
        }

        /// <summary>
        /// Re-runs Connect, which sets the intent again, moves Disconnected or Interrupted to
        /// Connecting and asks the manager to connect once more.
        /// </summary>
        public void OnEvidenceOfConnectability()
        {
            if (UserIntendsToConnect)
            {
                Connect();
            }
        }

        /// <summary>
        /// These methods pass values straight into the base-class subjects, so subscribers see them
        /// in the order they arrive.
        /// </summary>
        public void UpdateManufacturerData(ManufacturerDataPageContent md)
        {
            _manufacturerDataSubject.OnNext(md);
        }

        public void UpdateManufacturerId(int manufacturerId)
        {
            _manufacturerIdSubject.OnNext(manufacturerId);
        }

        public void UpdateProductId(int productId)
        {
            _modelIdSubject.OnNext(productId);
        }

        public void UpdateBatteryStatus(double? batteryLevel)
        {
            BatteryLevelSubject.OnNext(batteryLevel);
        }
    }
}
