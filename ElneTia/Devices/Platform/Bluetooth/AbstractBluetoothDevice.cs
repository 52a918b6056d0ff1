/*
 * Base for Bluetooth LE devices that links the device's state machine to an adapter. Connect and
 * Disconnect change the state and call the adapter, while the On... methods let adapter-side code
 * report connection events as state transitions. It also lists the distinct service UUIDs across
 * all characteristics and can mark the device as dual-band on the user-facing network stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth
{
    public abstract class AbstractBluetoothDevice : AbstractBlueDevice
    {
        #region Private Fields
        
        /// <summary>
        /// Receives this device on Connect and Disconnect. It is checked for null at construction.
        /// </summary>
        private readonly IBluetoothAdapter _hardwareConnector;

        /// <summary>
        /// Sometimes the advertising name is passed from the scan routine, not retrieved from the device. 
        /// Same value (they are the same column in the DB), consumer must save it to the appropriate device. 
        /// </summary>
        public readonly string AdvertisingName;

        #endregion

        #region Constructors & Destructors

        protected AbstractBluetoothDevice(string id,
                                          IDeviceService deviceService,
                                          IBluetoothAdapter hardwareConnector,
                                          string name,
                                          string advertisingName,
                                          SensorType sensorType,
                                          DeviceCategory deviceCategory,
                                          IDeviceScheduler deviceScheduler)
            : base(id,
                deviceService,
                name,
                NetworkType.Btle,
                sensorType,
                deviceCategory,
                deviceScheduler)
        {
            // The base constructor has already run by the time this throws.
            if (hardwareConnector == null)
            {
                throw new ArgumentNullException(nameof(hardwareConnector));
            }

            this.AdvertisingName = advertisingName;
            _hardwareConnector = hardwareConnector;
        }        

        protected override string ExtraLogInformation()
        {
            // Null-conditional access keeps logging working before DeviceInformation is set.
            return $"sensorType:{DeviceInformation?.SensorType}, deviceCategory:{DeviceInformation?.DeviceCategory}";
        }

        #endregion

        public void OnDeviceConnecting()
        {
            TransitionToConnecting();
        }

        public void OnDeviceInterrupted()
        {
            // When the state shows no intent to connect, the call is ignored and the state stays
            // as it is.
            if (State.ShowsUserIntentToConnect())
            {
                TransitionToInterrupted();
            }
        }

        public void OnDeviceConnected()
        {
            TransitionToConnected();
        }

        /// <summary>
        /// Returns true when the device moved to Interrupted rather than Disconnected. For example,
        /// recoverable = false while connected still gives Disconnected and returns false.
        /// </summary>
        public bool OnDeviceDisconnected(bool recoverable)
        {
            if (State.ShowsUserIntentToConnect() && recoverable)
            {
                // it is participating in an exercise
                // it has been 'lost', because failed/unplugged. 
                // but only for a limited amount of time, go ahead and try re-connecting. 
                TransitionToInterrupted();
                return true;
            }

            TransitionToDisconnected();
            return false;
        }

        public void OnDisconnected()
        {
            TransitionToDisconnected();
        }

        /// <summary>
        /// for BLE and ANT, serial numbers are unique, so id is the unique serial number and no scanner-specific id exists. 
        /// </summary>
        public override string? FriendlyId => null;

        public override void Connect()
        {
            // The state changes to Connecting before the adapter is asked, so observers see the
            // attempt first.
            TransitionToConnecting();
            _hardwareConnector.ConnectDevice(this);
        }

        public override void Disconnect()
        {
            // The adapter is called only when the move to Disconnecting succeeds.
            if (TransitionToDisconnecting())
            {
                // When the adapter returns false, the move to Disconnected is scheduled here
                // instead.
                if (!_hardwareConnector.DisconnectDevice(this))
                {
                    ScheduleTransitionToDisconnected();
                }
            }
        }

        public static readonly byte[] NotUsed = new byte[2];

        public IList<byte[]> ServiceUuids
        {
            get
            {
                // Recomputed on every read from AllCharacteristics. UUIDs are deduplicated by
                // content, not by reference.
                return AllCharacteristics
                    .Select(c => c.ServiceUuid)
                    .Distinct(new ByteArrayEqualityComparer())
                    .ToList();
            }
        }

        private class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
        {
            /// <summary>
            /// SequenceEqual throws on a null array, so a characteristic with a null ServiceUuid
            /// fails here.
            /// </summary>
            public bool Equals(byte[] x, byte[] y)
            {
                return x.SequenceEqual(y);
            }

            public int GetHashCode(byte[] obj)
            {
                unchecked
                {
                    // For example, the bytes [1, 2] hash to (17*31+1)*31+2 = 16370. The unchecked
                    // block lets long arrays wrap around instead of throwing on overflow.
                    int hash = 17;
                    foreach (var b in obj)
                    {
                        hash = hash * 31 + b;
                    }
                    return hash;
                }
            }
        }

        public void ShowAsDualband()
        {
            // Pushes Dualband onto the network subject inherited from the base class.
            UserFriendlyNetworkSubject.OnNext(UserFriendlyNetworkType.Dualband);
        }
    }
}
