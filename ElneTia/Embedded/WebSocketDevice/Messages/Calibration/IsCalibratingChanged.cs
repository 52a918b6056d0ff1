/*
 * Message telling the client, through the Result flag, whether the device with this id is
 * currently calibrating.
 */
using Newtonsoft.Json;

namespace ElneTia.Embedded.WebSocketDevice.Messages.Calibration
{
    public class IsCalibratingChanged : DeviceMessage
    {
        [JsonProperty]
        public const string Type = "CalibrationController.IsCalibratingChanged";
        public bool Result { get; }
        public string Id { get; }

        public IsCalibratingChanged()
        {
        }

        public IsCalibratingChanged(bool result, string id)
        {
            Result = result;
            Id = id;
        }
    }
}
