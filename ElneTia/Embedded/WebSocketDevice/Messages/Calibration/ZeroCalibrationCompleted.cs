/*
 * Message reporting a finished zero calibration, with offset, update time, status and auto-zero
 * status copied from the result at construction so the serialized form does not depend on the
 * result object.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class ZeroCalibrationCompleted : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.ZeroCalibrationCompleted";

        public string Id { get; }
        /// <summary>
        /// Offset is nullable and serializes as null when the result has none.
        /// </summary>
        public int? Offset { get; set; }
        public DateTime Updated { get; set; }
        public CalibrationStatus Status { get; set; }
        public AutoZeroStatus AutoZeroStatus { get; set; }

        public ZeroCalibrationCompleted()
        {
        }

        public ZeroCalibrationCompleted(
            [NotNull] IZeroCalibrationResult result,
            [NotNull] string id)
        {
            Id = id;
            Offset = result.Offset;
            Updated = result.Updated;
            Status = result.Status;
            AutoZeroStatus = result.AutoZeroStatus;
        }
    }
}
