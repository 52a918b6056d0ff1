/*
 * Base for ANT sensors whose channels are opened and closed through an ANT connector and a shared
 * command queue. Connect and Disconnect only ask the connector to act; the connector later reports
 * back through the Do... callbacks, which move the device state depending on whether the user
 * still wants a connection. Devices supporting common pages register handlers for manufacturer,
 * battery, product and error pages. On reaching Connected, they queue requests for the first three
 * on their assigned channel. AntChannelId converts between the colon-separated string id devices
 * carry and the four-byte channel id form.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Commands;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Messages;
using ElneTia.Devices.Platform.ANT.Pages;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;


namespace ElneTia.Devices.Platform.ANT
{
    public abstract class AbstractAntNonAndroidDevice : AbstractAntDevice
    {
        /// <summary>
        /// Extends the base creation bundle with the ANT channel, connector, hardware, queue,
        /// discovery and action services, so a device factory needs only this object and an id.
        /// </summary>
        public class SharedCreationParameters : AbstractAntDevice.SharedCreationParameters
        {
            public readonly IAntChannelTracker AntChannelTracker;
            public readonly IAntConnector AntConnector;
            public readonly IANTHardwareConnector ANTHardwareConnector;
            public readonly IANTCommandQueue ANTCommandQueue;
            public readonly IDeviceDiscoveryTracking DeviceDiscoveryTracking;
            public readonly IActionTracker ActionTracker;

            public SharedCreationParameters(
                IDeviceService deviceService,
                IDeviceScheduler deviceScheduler,
                IAntDeviceIdentityChangedListener antDeviceIdentityChangedListener,
                IAntChannelTracker antChannelTracker,
                IAntConnector antConnector,
                IANTHardwareConnector antHardwareConnector,
                IANTCommandQueue antCommandQueue,
                IDeviceDiscoveryTracking deviceDiscoveryTracking,
                IActionTracker actionTracker
            ) : base(
                deviceService,
                deviceScheduler,
                antDeviceIdentityChangedListener
            )
            {
                AntChannelTracker = antChannelTracker;
                AntConnector = antConnector;
                ANTHardwareConnector = antHardwareConnector;
                ANTCommandQueue = antCommandQueue;
                DeviceDiscoveryTracking = deviceDiscoveryTracking;
                ActionTracker = actionTracker;
            }
        }

        protected readonly IANTCommandQueue ANTCommandQueue;
        protected readonly IAntChannelTracker AntChannelTracker;
        protected readonly IAntConnector AntConnector;
        /// <summary>
        /// Filled here only when supportsCommonPages is true; it is protected so subclasses can
        /// reach it.
        /// </summary>
        protected readonly IList<IPageHandler> PageHandlers = new List<IPageHandler>();
        protected readonly IANTHardwareConnector AntHardwareConnector;
        protected DeviceDataMonitor DeviceDataMonitor;

        /// <summary>
        /// Channel message period used when building the pairing command; each subclass supplies
        /// its own value.
        /// </summary>
        public abstract ushort Period { get; }

        protected AbstractAntNonAndroidDevice(
            SharedCreationParameters sharedParams,
            string id,
            string name,
            SensorType sensorType,
            DeviceCategory deviceCategory,
            bool supportsCommonPages
        ) : base(
            sharedParams,
            id,
            name,
            NetworkType.Ant,
            sensorType,
            deviceCategory
        )
        {
            ANTCommandQueue = sharedParams.ANTCommandQueue;
            AntChannelTracker = sharedParams.AntChannelTracker;
            AntConnector = sharedParams.AntConnector;
            AntHardwareConnector = sharedParams.ANTHardwareConnector;

            
            if (supportsCommonPages)
            {
                // Each time the state becomes Connected, requests for manufacturer, battery and
                // product data are queued. The subscription is held in a local captured by the
                // manufacturer handler below, so the first manufacturer page disposes it and later
                // reconnects queue none of the three requests.
                var requestManufacturerDataOnConnected =
                    DeviceStateChanged.Where(
                        _ => State == DeviceState.Connected
                    ).Subscribe(
                        _ =>
                        {
                            GetManufacturingInformation();
                            GetBatteryStatus();
                            GetProductInformation();
                        }
                    );
                var manufacturerDataPageHandler = new ManufacturerDataPageHandler(
                    md =>
                    {
                        // Nulling the variable after Dispose means a repeated manufacturer page
                        // finds nothing to dispose, and the null-conditional makes that a no-op.
                        requestManufacturerDataOnConnected?.Dispose();
                        requestManufacturerDataOnConnected = null;
                        _manufacturerDataSubject.OnNext(md);
                        // Revision, manufacturer and model are joined with colons, e.g. revision
                        // 3, manufacturer 1, model 42 give "3:1:42".
                        HardwareVersionSubject.OnNext(
                            $"{md.HardwareRevision}:{md.ManufacturerId}:{md.ModelNumber}"
                        );
                    }
                );

                PageHandlers.Add(manufacturerDataPageHandler);

                var batteryPageHandler = new BatteryStatusPageHandler(
                    (bl) => BatteryLevelSubject.OnNext(bl)
                );

                PageHandlers.Add(batteryPageHandler);

                var productInfoPageHandler = new ProductInfoDataPageHandler(
                    pi =>
                    {
                        // Main and supplemental revisions are joined with a colon, e.g. 12 and 255
                        // give "12:255".
                        SoftwareVersionSubject.OnNext(
                            $"{pi.SoftwareRevisionMain}:{pi.SoftwareRevisionSupplemental}"
                        );
                        TrackingLastFileLogger.Log(
                            $"[{Id}] [{Name}] Software version: {pi}",
                            "AntProductInfoUpdated"
                        );
                    }
                );

                PageHandlers.Add(productInfoPageHandler);

                var errorHandler = new ErrorDescriptionPageHandler();
                PageHandlers.Add(errorHandler);
            }
        }

        /// <summary>
        /// Parsed from the string id on every read, so an id without three numeric colon-separated
        /// fields throws here.
        /// </summary>
        public int DeviceNumber => new AntChannelId(Id).DeviceNumber;

        /// <summary>
        /// The connector is asked only when the transition to Connecting succeeds, so a Connect in
        /// a state that refuses it does nothing further.
        /// </summary>
        public override void Connect()
        {
            if (TransitionToConnecting())
            {
                AntConnector.ConnectDevice(this);
            }
        }

        public override void Disconnect()
        {
            if (TransitionToDisconnecting())
            {
                AntConnector.DisconnectDevice(this);
            }
        }

        /// <summary>
        /// Called once the channel has opened. If the user has stopped wanting the connection
        /// meanwhile, the freshly opened channel is closed again instead of the device being
        /// reported Connected.
        /// </summary>
        public void DoDeviceChannelOpened()
        {
            if (State.ShowsUserIntentToConnect())
            {
                TransitionToConnected();
            }
            else
            {
                TransitionToDisconnecting();
                AntConnector.DisconnectDevice(this);
            }
        }

        /// <summary>
        /// Interrupted keeps a wanted device waiting to reconnect. A closure the user did not
        /// intend to prevent, or one judged unrecoverable, ends in Disconnected.
        /// </summary>
        public void DoDeviceChannelClosed(bool errorLooksRecoverable)
        {
            if (State.ShowsUserIntentToConnect() && errorLooksRecoverable)
            {
                TransitionToInterrupted();
            }
            else
            {
                TransitionToDisconnected();
            }
        }

        /// <summary>
        /// Returns false when the device was still wanted and has been moved to Interrupted with
        /// its channel released. Returns true, changing nothing, when no connection was wanted.
        /// </summary>
        public bool DoDeviceMissing()
        {
            if (State.ShowsUserIntentToConnect())
            {
                TransitionToInterrupted();
                AntConnector.DisconnectDevice(this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reconnects a returning device only if the user still wants it. An Interrupted device is
        /// first moved back to Connecting, while other wanted states keep their state and just
        /// reconnect.
        /// </summary>
        public void DoDeviceUnmissing()
        {
            if (State.ShowsUserIntentToConnect())
            {
                if (State == DeviceState.Interrupted)
                {
                    TransitionToConnecting();
                }
                AntConnector.ConnectDevice(this);
            }
        }

        /// <summary>
        /// Shows only the device number with invariant digits, e.g. id "4660:120:1" gives "4660".
        /// </summary>
        public override string FriendlyId => new AntChannelId(Id).DeviceNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Subclasses may override this. The default pairs on the given channel using this device's
        /// channel id and Period.
        /// </summary>
        public virtual IANTCommand GetPairingCommand(IAntConnector antConnector, byte channel) => new PairDeviceCommand(channel, antConnector, AntHardwareConnector)
        {
            ChannelId = new AntChannelId(Id),
            Period = Period,
        };

        /// <summary>
        /// The three request helpers share one pattern: with no channel assigned to this id they
        /// return quietly, otherwise they queue a single message on that already open channel.
        /// </summary>
        private void GetManufacturingInformation()
        {
            byte? channel = AntChannelTracker.GetChannelFor(Id);
            if (!channel.HasValue)
            {
                return;
            }

            var cmd = new SingleMessageCommandUsingOpenChannel(
                channel.Value,
                AntConnector,
                AntHardwareConnector
            )
            {
                Message = new GetManufacturersInformation(channel.Value)
            };
            ANTCommandQueue.Enqueue(cmd);
        }

        private void GetProductInformation()
        {
            byte? channel = AntChannelTracker.GetChannelFor(Id);
            if (!channel.HasValue)
            {
                return;
            }

            var cmd = new SingleMessageCommandUsingOpenChannel(
                channel.Value,
                AntConnector,
                AntHardwareConnector
            )
            {
                Message = new GetProductionInformation(channel.Value)
            };
            ANTCommandQueue.Enqueue(cmd);
        }

        private void GetBatteryStatus()
        {
            byte? channel = AntChannelTracker.GetChannelFor(Id);
            if (!channel.HasValue)
            {
                return;
            }

            var cmd = new SingleMessageCommandUsingOpenChannel(
                channel.Value,
                AntConnector,
                AntHardwareConnector
            )
            {
                Message = new GetBatteryStatus(channel.Value, null)
            };
            ANTCommandQueue.Enqueue(cmd);
        }

        public abstract void HandlePage(AntResponse antResponse, byte[] dataPayload);
    }

    /// <summary>
    /// ANT channel id made of a 16-bit device number, a pairing flag, a 7-bit device type and a
    /// transmission type.
    /// </summary>
    public struct AntChannelId
    {
        public ushort DeviceNumber { get; private set; }
        public bool PairingBit { get; private set; }
        public byte DeviceTypeId { get; private set; }
        public byte TransmissionTypeId { get; private set; }

        /// <summary>
        /// Parses "deviceNumber:deviceType:transmissionType" in decimal, e.g. "4660:120:1". Fewer
        /// than three fields throws on indexing, and non-numeric or out-of-range values throw from
        /// Parse. PairingBit stays false because the string has no field for it.
        /// </summary>
        public AntChannelId(string id) : this()
        {
            var idFields = id.Split(':');

            DeviceNumber = ushort.Parse(idFields[0], System.Globalization.CultureInfo.InvariantCulture);
            DeviceTypeId = byte.Parse(idFields[1], System.Globalization.CultureInfo.InvariantCulture);
            TransmissionTypeId = byte.Parse(idFields[2], System.Globalization.CultureInfo.InvariantCulture);
        }

        internal AntChannelId(IList<byte> rawId) : this()
        {
            // The device number is little-endian: bytes 0x34, 0x12 give 0x1234 = 4660.
            DeviceNumber = (ushort)(rawId[0] + (rawId[1] << 8));
            // Byte 2 packs the pairing flag in its top bit and the device type in the low seven
            // bits. For example, 0xF8 gives pairing true, type 120, and 0x78 gives pairing false,
            // type 120.
            PairingBit = Convert.ToBoolean(rawId[2] & 0x80);
            DeviceTypeId = (byte)(rawId[2] & 0x7F);
            TransmissionTypeId = rawId[3];
        }

        /// <summary>
        /// Inverse of the byte constructor: device 4660, type 120, pairing true, transmission 1
        /// give bytes 0x34, 0x12, 0xF8, 0x01.
        /// </summary>
        internal byte[] ToByteArray()
        {
            var byteList = new List<byte>();
            byteList.Add((byte)DeviceNumber);
            byteList.Add((byte)(DeviceNumber >> 8));
            byteList.Add((byte)(DeviceTypeId | ((PairingBit ? 1 : 0) << 7)));
            byteList.Add(TransmissionTypeId);
            return byteList.ToArray();
        }

        /// <summary>
        /// Produces the form the string constructor parses. PairingBit is not included, so it is
        /// lost on a round trip through the string.
        /// </summary>
        public string ToStringId()
        {
            return DeviceNumber + ":" + DeviceTypeId + ":" + TransmissionTypeId;
        }
    }
}
