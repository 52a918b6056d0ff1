/*
 * Message telling the client, through the Result flag, whether calibration is ready for the device
 * with this id.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class IsCalibrationReady : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.IsCalibrationReady";
        public bool Result { get; }
        public string Id { get; }

        public IsCalibrationReady()
        {
        }

        public IsCalibrationReady(bool result, string id)
        {
            Result = result;
            Id = id;
        }
    }
}
