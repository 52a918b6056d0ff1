/*
 * Message reporting a finished spindown calibration: the constructor copies time, temperature,
 * offset, update time and status from the result so they are serialized as plain values beside the
 * device id.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Devices;
using static System.Runtime.Serialization.FormatterServices;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class SpindownCalibrationCompleted : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.SpindownCalibrationCompleted";

        // Non-const fields required for proper serialization
        public string Id { get; }
        public float Time { get; set; }
        /// <summary>
        /// Temperature and Offset are nullable, so they serialize as null when the result has no
        /// value for them.
        /// </summary>
        public float? Temperature { get; set; }
        public int? Offset { get; set; }
        public DateTime Updated { get; set; }
        public CalibrationStatus Status { get; set; }

        public SpindownCalibrationCompleted()
        {
        }

        public SpindownCalibrationCompleted(
            [NotNull] ISpindownResult result,
            [NotNull] string id)
        {
            Id = id;
            Time = result.Time;
            Temperature = result.Temperature;
            Offset = result.Offset;
            Updated = result.Updated;
            Status = result.Status;
        }
    }
}
