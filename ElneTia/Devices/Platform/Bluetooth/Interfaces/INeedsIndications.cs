namespace ElneTia.Devices.Platform.Bluetooth.Interfaces
{
    /// <summary>
    /// Subscribed for indications after connecting.
    /// </summary>
    public interface INeedsIndications : ICharacteristic
    {
    }
}
