namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// a summary model of the device
    /// </summary>
    public class DeviceDetailModel
    {

        /// <summary>
        /// The device id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The manufacturer id for ANT devices
        /// </summary>
        public int? AntManufacturerId { get; set; }

        /// <summary>
        /// The model id for ANT devices
        /// </summary>
        public int? AntModelId { get; set; }

        /// <summary>
        /// The advertising data that can be matched to the device
        /// </summary>
        public string AdvertisingData { get; set; }

        /// <summary>
        /// If the device supports BLE
        /// </summary>
        public bool SupportsBluetooth { get; set; }

        /// <summary>
        /// If it supports ANT
        /// </summary>
        public bool SupportsAnt { get; set; }

        /// <summary>
        /// The sensor type of the device - power vs HR vs cadence
        /// </summary>
        public int SensorType { get; set; }

        /// <summary>
        /// The pairing instructions for this device
        /// </summary>
        public int? PairingHelpId { get; set; }

        /// <summary>
        /// The best practices for this device
        /// </summary>
        public int? BestPracticesId { get; set; }

        /// <summary>
        /// When the device was updated on the server
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
