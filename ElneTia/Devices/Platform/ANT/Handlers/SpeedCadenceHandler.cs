namespace ElneTia.Devices.Platform.ANT.Handlers
{
    /// <summary>
    /// Claims data responses whose extended channel id carries device type 121, the combined
    /// speed and cadence sensor.
    /// </summary>
    public class SpeedCadenceHandler : AbstractAntHandler
    {
        public override bool CanHandle(AntResponse response)
        {
            return response is IExtendedAntResponse { AntChannelId: { DeviceTypeId: 121 } } && response is IDataAntResponse;
        }

        public override AbstractAntNonAndroidDevice CreateDevice(AbstractAntNonAndroidDevice.SharedCreationParameters sharedParams, string id)
        {
            return new AntSpeedCadenceDevice(sharedParams, id);
        }
    }
}
