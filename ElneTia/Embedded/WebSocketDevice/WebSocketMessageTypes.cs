/*
 * String constants that identify each kind of message sent over the WebSocket link. The constant's
 * value, not its field name, is the text a peer sees, and many field names differ from their
 * values. The values follow several styles: a "Device_" prefix for device events, a dotted
 * "Owner.Event" form for controller, logging, calibration, ANT and Bluetooth messages, and bare
 * names for a few updates. Changing a value changes what is sent, so any peer matching on the old
 * text no longer recognises it.
 */
namespace ElneTia.Embedded.WebSocketDevice
{
    public class WebSocketMessageTypes
    {
        public const string DeviceNetworkAvailability = "Device_NetworkAvailability";
        public const string DeviceLost = "Device_Lost";
        public const string DeviceDiscovered = "Device_Discovered";
        public const string DeviceUserFriendlyNetworkChanged = "Device_UserFriendlyNetworkChanged";
        public const string DeviceBatteryLevelChanged = "Device_BatteryLevelChanged";
        public const string DeviceStateChanged = "Device_StateChanged";
        public const string DeviceInfoChanged = "Device_InfoChanged";
        public const string DeviceSignalStrengthChanged = "Device_SignalStrengthChanged";
        /// <summary>
        /// nameof makes the value equal the field name, "CadenceUpdated", so renaming the field
        /// also changes the text that is sent; the same holds for the next two.
        /// </summary>
        public const string CadenceUpdated = nameof(CadenceUpdated);
        public const string HeartRateUpdated = nameof(HeartRateUpdated);
        public const string SpeedUpdated = nameof(SpeedUpdated);
        /// <summary>
        /// Unlike most device events, this value and DevicePowerChanged carry no "Device_" prefix.
        /// </summary>
        public const string TrainerModeChanged = "TrainerModeChanged";
        public const string DevicePowerChanged = "DevicePowerChanged";
        public const string SpindownCalibrationReadySpeedChanged = "Device_SpindownCalibrationReadySpeedChanged";
        /// <summary>
        /// The value carries a "Device_" prefix that the field name lacks; SoftwareVersionUpdated
        /// below does the same.
        /// </summary>
        public const string HardwareVersionUpdated = "Device_HardwareVersionUpdated";
        public const string SoftwareVersionUpdated = "Device_SoftwareVersionUpdated";
        /// <summary>
        /// These four use the dotted form, so they differ from the bare CadenceUpdated,
        /// HeartRateUpdated and SpeedUpdated values above.
        /// </summary>
        public const string DeviceControllerPowerUpdated = "DeviceController.PowerUpdated";
        public const string DeviceControllerCadenceUpdated = "DeviceController.CadenceUpdated";
        public const string DeviceControllerHeartRateUpdated = "DeviceController.HeartRateUpdated";
        public const string DeviceControllerSpeedUpdated = "DeviceController.SpeedUpdated";
        public const string CompleteLogs = "Logging.CompleteLogs";
        public const string LogFileId = "Logging.LogFileId";
        public const string WriteLine = "Logging.WriteLine";
        public const string IsCalibratingChanged = "CalibrationController.IsCalibratingChanged";
        public const string IsCalibrationReady = "CalibrationController.IsCalibrationReady";
        public const string SpindownCalibrationCompleted = "CalibrationController.SpindownCalibrationCompleted";
        public const string SpindownCalibrationFailure = "CalibrationController.SpindownCalibrationFailure";
        public const string ZeroCalibrationCompleted = "CalibrationController.ZeroCalibrationCompleted";
        public const string ZeroCalibrationFailure = "CalibrationController.ZeroCalibrationFailure";
        public const string AntManufacturerId = "AntDevice.AntManufacturerId";
        public const string AntModelId = "AntDevice.AntModelId";
        public const string BluetoothManufacturerName = "BluetoothDevice.ManufacturerName";

        public const string DeviceRecording = "Device_Recording";
    }
}
