using CoreBluetooth;
using System;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.iOS.Bluetooth
{
    /// <summary>
    /// Per-peripheral discovery and connection record; holds no logic of its own, so the flags are
    /// only kept consistent by whoever sets them.
    /// </summary>
    class PeripheralData
    {
        #region Properties and Member Variables 

        /// <summary>
        /// This is the actual physical peripheral
        /// </summary>
        internal CBPeripheral Peripheral { get; set; }

        /// <summary>
        /// Advertising data from the peripheral
        /// Service UUID's, local name, etc
        /// </summary>
        internal AdvertisingData AdvertisingData { get; }

        /// <summary>
        /// The device that represents the peripheral.
        /// Heart Rate Monitor, Power Meter, Trainer, etc
        /// </summary>
        internal AbstractBluetoothDevice Device { get; set; }

        /// <summary>
        /// Time the peripheral was last seen
        /// </summary>
        internal DateTime LastSeen { get; set; }

        /// <summary>
        /// Whether the peripheral is connected or not
        /// </summary>
        internal bool IsConnected { get; set; }

        /// <summary>
        /// Whether the peripheral has been disconnected
        /// by a user or not, mostly used when trying to
        /// re-connect to the peripheral if we become disconnected
        /// </summary>
        internal bool IsDisconnectedByUser { get; set; }

        /// <summary>
        /// Whether the peripheral has been lost or not
        /// </summary>
        internal bool IsLost { get; set; }

        /// <summary>
        /// Whether the peripheral should re-connect or not
        /// is it a device that the user has discovered and wants to connect to
        /// </summary>
        internal bool ShouldReconnect { get; set; }

        /// <summary>
        /// How many times the device has been seen.
        /// This gives the ability to only add it to the available list
        /// after it has been seen X amount of times.
        /// </summary>
        internal int SeenCount { get; set; }
        #endregion

        #region Constructor 

        internal PeripheralData(CBPeripheral peripheral, AdvertisingData advertisingData)
        {
            // Peripheral stays settable so the record can be pointed at a new CBPeripheral without
            // losing its counters and flags.
            Peripheral = peripheral;
            // AdvertisingData is get-only and set once here, so later advertisements cannot
            // replace it on this instance.
            AdvertisingData = advertisingData;

            // Stamped in UTC at creation so a freshly discovered peripheral starts out as just
            // seen, and comparisons against LastSeen stay unaffected by local time zone changes.
            LastSeen = DateTime.UtcNow;
        }
        #endregion
    }
}
