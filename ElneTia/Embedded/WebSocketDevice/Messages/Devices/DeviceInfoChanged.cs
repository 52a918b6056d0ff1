/*
 * Message reporting updated device info: whether calibration is supported and the default test
 * mode, both possibly null, alongside the device id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Shared.Services.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Devices
{
    public class DeviceInfoChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "Device_InfoChanged";

        public bool? IsCalibrationSupported { get; }
        public ITrainerMode DefaultTestMode { get; }
        public string Id { get; }

        public DeviceInfoChanged()
        {
        }

        /// <summary>
        /// Arguments are stored as given with no null checks, so a null test mode or calibration
        /// flag is sent as null.
        /// </summary>
        public DeviceInfoChanged(
            string id, bool? isCalibratuIsCalibrationSupported, ITrainerMode defaultTestMode)
        {
            Id = id;
            IsCalibrationSupported = isCalibratuIsCalibrationSupported;
            DefaultTestMode = defaultTestMode;
        }
    }
}
