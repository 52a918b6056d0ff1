/*
 * Message reporting a failed spindown calibration for a device id, accepting either a general
 * calibration result or a spindown result.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Devices;
using static System.Runtime.Serialization.FormatterServices;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class SpindownCalibrationFailure : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.SpindownCalibrationFailure";
        public string Id { get; }
        public CalibrationStatus Status { get; set; }

        public SpindownCalibrationFailure()
        {
        }

        public SpindownCalibrationFailure(
            [NotNull] ICalibrationResult result,
            [NotNull] string id)
        {
            Id = id;
            // Status is set to Unknown whatever result is passed in; none of the result's data is
            // copied.
            Status = CalibrationStatus.Unknown;
        }

        public SpindownCalibrationFailure(
            [NotNull] ISpindownResult result,
            [NotNull] string id)
        {
            Id = id;
            Status = CalibrationStatus.Unknown;
        }
    }
}
