/*
 * Message reporting a failed zero calibration for a device id; both constructors ignore the
 * result's content and set Status to Unknown.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class ZeroCalibrationFailure : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.ZeroCalibrationFailure";
        public string Id { get; }
        public CalibrationStatus Status { get; set; }

        public ZeroCalibrationFailure()
        {
        }

        /// <summary>
        /// Overloads exist for general and zero calibration results, so callers holding either can
        /// build the same failure message.
        /// </summary>
        public ZeroCalibrationFailure(
            [NotNull] ICalibrationResult result,
            [NotNull] string id)
        {
            Id = id;
            Status = CalibrationStatus.Unknown;
        }

        public ZeroCalibrationFailure(
            [NotNull] IZeroCalibrationResult result,
            [NotNull] string id)
        {
            Id = id;
            Status = CalibrationStatus.Unknown;
        }
    }
}
