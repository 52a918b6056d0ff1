/*
 * Message carrying the speed at which the device with this id is ready for spindown calibration.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class SpindownCalibrationReadySpeedChanged : DeviceMessage
    {
        /// <summary>
        /// This tag uses the Device_ prefix rather than the CalibrationController form of the other
        /// calibration messages.
        /// </summary>
        [JsonProperty]
        public const string Type = "Device_SpindownCalibrationReadySpeedChanged";

        public string Id { get; }

        public float Speed { get; set; }

        public SpindownCalibrationReadySpeedChanged()
        {
        }

        public SpindownCalibrationReadySpeedChanged(
            float speed,
            [NotNull] string id)
        {
            Id = id;
            Speed = speed;
        }
    }
}
