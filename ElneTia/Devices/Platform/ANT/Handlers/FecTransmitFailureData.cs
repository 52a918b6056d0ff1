/*
 * Holds the start time and duration of one event plus the identifying details of one device,
 * including optional hardware revision, manufacturer and model numbers; StartTime is serialized
 * through a custom JSON converter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ElneTia.Shared.Logging;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class FecTransmitFailureData
    {
        [JsonConverter(typeof(RoundedDateTimeSerializer))]
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }

        public string NetworkType { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int? HardwareRevision { get; set; }
        public int? ManufacturerId { get; set; }
        public int? ModelNumber { get; set; }
    }
}
